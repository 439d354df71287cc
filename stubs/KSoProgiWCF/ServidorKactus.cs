// Stand-in for the Kactus application server: listens on loopback, speaks net.tcp (.NET Message Framing with
// WCF binary encoding, TLS with a self-signed certificate for localhost) and hands each call of IKSoProgiWCF to
// ServicioKactus, one instance a session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using KSoProgiBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace KSoProgiWCF
{
    public class ServidorKactus
    {
        const string Ns = "http://kactus";
        static readonly Type[] TiposConocidos = { typeof(object[]) };
        readonly TcpListener listener;
        readonly List<TcpClient> sesiones = new List<TcpClient>();
        readonly Dictionary<string, string> usuarios;
        readonly SqliteConnection baseDatos = new SqliteConnection("Data Source=:memory:");
        readonly X509Certificate2 certificado = Certificado();

        public ServidorKactus(int puerto, Dictionary<string, string> usuarios)
        {
            listener = new TcpListener(IPAddress.Loopback, puerto);
            this.usuarios = usuarios;
        }

        public static void Main(string[] args)
        {
            Dictionary<string, string> usuarios = args.Skip(1).Select(a => a.Split(':', 2)).ToDictionary(a => a[0], a => a[1]);
            new ServidorKactus(int.Parse(args[0]), usuarios).Iniciar();
            Thread.Sleep(Timeout.Infinite);
        }

        public void Iniciar()
        {
            baseDatos.Open();
            listener.Start();
            Console.WriteLine("KSoProgiWCF listo en net.tcp://" + listener.LocalEndpoint + "/IKSoProgiWCF");
            Task.Run(Aceptar);
        }

        public void Detener()
        {
            listener.Stop();
            lock (sesiones)
            {
                sesiones.ForEach(s => s.Close());
            }
            baseDatos.Close();
        }

        // Certificado del servidor para localhost: se crea la primera vez y el usuario actual lo confia (CurrentUser\Root).
        static X509Certificate2 Certificado()
        {
            const string nombre = "CN=localhost, O=KSoProgiWCF";
            using (X509Store personal = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                personal.Open(OpenFlags.ReadWrite);
                X509Certificate2 certificado = personal.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, nombre, true).FirstOrDefault();
                if (certificado == null)
                {
                    using (RSA clave = RSA.Create(2048))
                    using (X509Store raiz = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                    {
                        CertificateRequest solicitud = new CertificateRequest(nombre, clave, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                        SubjectAlternativeNameBuilder nombres = new SubjectAlternativeNameBuilder();
                        nombres.AddDnsName("localhost");
                        solicitud.CertificateExtensions.Add(nombres.Build());
                        certificado = solicitud.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
                        personal.Add(certificado);
                        raiz.Open(OpenFlags.ReadWrite);
                        raiz.Add(X509CertificateLoader.LoadCertificate(certificado.RawData));
                    }
                }
                return certificado;
            }
        }

        async Task Aceptar()
        {
            while (true)
            {
                TcpClient cliente;
                try
                {
                    cliente = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                lock (sesiones)
                {
                    sesiones.Add(cliente);
                }
                _ = Task.Run(() => Atender(cliente));
            }
        }

        void Atender(TcpClient cliente)
        {
            try
            {
                Stream red = cliente.GetStream();
                MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                ServicioKactus servicio = new ServicioKactus(usuarios, baseDatos);
                int registro;
                // Preambulo: version, modo, via, codificacion y el paso a TLS, hasta el fin de preambulo.
                while ((registro = red.ReadByte()) != 0x0C)
                {
                    // Each preamble record's content is read and thrown away without a check, so
                    // any version, mode, via or encoding passes, and every 0x09 upgrade request
                    // gets 0x0A and a TLS handshake. A WCF net.tcp listener instead checks the via
                    // and the requested upgrade, and answers a mismatch with a fault record.
                    LeerBytes(red, registro == 0x02 || registro == 0x09 ? LeerTamano(red) : registro == 0x00 ? 2 : 1);
                    if (registro == 0x09)
                    {
                        red.WriteByte(0x0A);
                        SslStream tls = new SslStream(red);
                        tls.AuthenticateAsServer(certificado);
                        red = tls;
                    }
                }
                // Solo acepta sesiones cifradas con TLS.
                if (!(red is SslStream))
                {
                    return;
                }
                red.WriteByte(0x0B);
                while ((registro = red.ReadByte()) == 0x06)
                {
                    Message peticion = codificador.ReadMessage(new ArraySegment<byte>(LeerBytes(red, LeerTamano(red))), buffers);
                    ArraySegment<byte> salida = codificador.WriteMessage(Responder(servicio, peticion), int.MaxValue, buffers);
                    MemoryStream sobre = new MemoryStream();
                    sobre.WriteByte(0x06);
                    for (int tamano = salida.Count; ; tamano >>= 7)
                    {
                        sobre.WriteByte((byte)(tamano < 0x80 ? tamano : (tamano & 0x7F) | 0x80));
                        if (tamano < 0x80)
                        {
                            break;
                        }
                    }
                    sobre.Write(salida);
                    red.Write(sobre.ToArray());
                }
                if (registro == 0x07)
                {
                    red.WriteByte(0x07);
                }
            }
            catch (Exception)
            {
                // La sesion se cerro o el servidor se detuvo.
            }
            finally
            {
                cliente.Close();
                lock (sesiones)
                {
                    sesiones.Remove(cliente);
                }
            }
        }

        static int LeerTamano(Stream red)
        {
            int tamano = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int parte = LeerBytes(red, 1)[0];
                tamano |= (parte & 0x7F) << desplazamiento;
                if (parte < 0x80)
                {
                    return tamano;
                }
            }
        }

        static byte[] LeerBytes(Stream red, int cantidad)
        {
            byte[] datos = new byte[cantidad];
            red.ReadExactly(datos);
            return datos;
        }

        static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, TiposConocidos);
        }

        Message Responder(ServicioKactus servicio, Message peticion)
        {
            // If the request's Action matches no operation of IKSoProgiWCF, First throws here,
            // outside the try, so the session closes with no reply. A WCF service answers such a
            // request with a fault message.
            MethodInfo operacion = typeof(IKSoProgiWCF).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == peticion.Headers.Action);
            OperationContractAttribute contrato = operacion.GetCustomAttribute<OperationContractAttribute>();
            ParameterInfo[] parametros = operacion.GetParameters();
            object[] argumentos = new object[parametros.Length];
            XmlDictionaryReader lector = peticion.GetReaderAtBodyContents();
            lector.ReadStartElement();
            foreach (ParameterInfo parametro in parametros.Where(p => !p.IsOut))
            {
                argumentos[parametro.Position] = Serializador(parametro.ParameterType, parametro.Name).ReadObject(lector);
            }
            object primero = argumentos.FirstOrDefault();
            Console.WriteLine((operacion.Name + " " + (primero is object[] arreglo ? arreglo.FirstOrDefault() : primero)).TrimEnd());
            Message respuesta;
            try
            {
                if (operacion.Name != "ProgramLogin" && servicio.Usuario == null)
                {
                    throw new FaultException("Debe ingresar al sistema");
                }
                object resultado = operacion.Invoke(servicio, BindingFlags.DoNotWrapExceptions, null, argumentos, null);
                XDocument cuerpo = new XDocument();
                using (XmlWriter escritor = cuerpo.CreateWriter())
                {
                    escritor.WriteStartElement(operacion.Name + "Response", Ns);
                    if (operacion.ReturnType != typeof(void))
                    {
                        Serializador(operacion.ReturnType, operacion.Name + "Result").WriteObject(escritor, resultado);
                    }
                    foreach (ParameterInfo parametro in parametros.Where(p => p.ParameterType.IsByRef))
                    {
                        Serializador(parametro.ParameterType, parametro.Name).WriteObject(escritor, argumentos[parametro.Position]);
                    }
                    escritor.WriteEndElement();
                }
                respuesta = Message.CreateMessage(peticion.Version, contrato.ReplyAction, cuerpo.CreateReader());
            }
            catch (Exception e)
            {
                respuesta = Message.CreateMessage(peticion.Version, new FaultCode("Sender"), e.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = peticion.Headers.MessageId;
            return respuesta;
        }
    }
}
