// Stand-in for the Kactus application server: answers IKSoProgiWCF with plain rules computed from the input,
// over one in-memory SQLite database shared by the sessions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using KSoProgiBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace KSoProgiWCF
{
    public class ServicioKactus : IKSoProgiWCF
    {
        readonly Dictionary<string, string> usuarios;
        readonly SqliteConnection baseDatos;

        public ServicioKactus(Dictionary<string, string> usuarios, SqliteConnection baseDatos)
        {
            this.usuarios = usuarios;
            this.baseDatos = baseDatos;
        }

        public string Usuario { get; private set; }

        public object Empresa { get; private set; }

        object[] Consultar(string sql, object[] argumentos)
        {
            lock (baseDatos)
            {
                SqliteCommand comando = baseDatos.CreateCommand();
                comando.CommandText = sql;
                for (int i = 0; argumentos != null && i < argumentos.Length; i++)
                {
                    comando.Parameters.AddWithValue("$" + (i + 1), argumentos[i] ?? DBNull.Value);
                }
                List<object> filas = new List<object>();
                using (SqliteDataReader lector = comando.ExecuteReader())
                {
                    while (lector.Read())
                    {
                        object[] fila = new object[lector.FieldCount];
                        lector.GetValues(fila);
                        filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                    }
                }
                return filas.ToArray();
            }
        }

        object[] PrimeraColumna(object[] filas)
        {
            return filas.Select(f => ((object[])f)[0]).ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string clave;
            if (pDataIN.Length == 2 && usuarios.TryGetValue(Convert.ToString(pDataIN[0]), out clave) && clave == Convert.ToString(pDataIN[1]))
            {
                Usuario = Convert.ToString(pDataIN[0]);
                pDataOUT = new object[] { pDataIN[0] };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no valida";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(p + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pDataOut = pDataIn;
            pStError = "";
            return 0;
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Procesar(pDataIn, out pDataOut, out pStError);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Consultar("insert into " + ProviderName + " values (" + string.Join(", ", fila.Select((v, i) => "$" + (i + 1))) + ")", fila);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] filas = Consultar(string.IsNullOrEmpty(CommandText) ? "select * from " + ProviderName : CommandText, Params);
            if (Count != -1)
            {
                filas = filas.Take(Count).ToArray();
            }
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", PrimeraColumna(Consultar("select name from sqlite_master where type = 'table' order by name", null)));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return PrimeraColumna(Consultar("select name from pragma_table_info($1)", new object[] { ProviderName }));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string buscado = Convert.ToString(Row, CultureInfo.InvariantCulture);
            return Consultar("select * from " + ProviderName, null).FirstOrDefault(f => Convert.ToString(((object[])f)[0], CultureInfo.InvariantCulture) == buscado);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Consultar(CommandText, Params as object[] ?? new object[] { Params });
        }
    }
}
