/*
 * SpParam describes one stored-procedure parameter: its name, its value, an optional SQL type and
 * whether it is an output parameter.
 */
using System.Data.SqlClient;
using System.Data;

namespace TaskExtension
{
    public class BaseWorker
    {
        public BaseWorker()
        {

        }
        public struct SpParam
        {
            public string ParamName;
            public object Value;
            public SqlDbType? DbType;
            public bool IsOutput;
        }

    }
}
