/*
 * Pairs a task status with a stored procedure name and its parameters; the parameter list starts
 * empty, so parameters can be added without creating one.
 */
using System.Collections.Generic;

namespace TaskExtension
{
    public class Result
    {
        public List<BaseWorker.SpParam> StoredProcedureParameters = new List<BaseWorker.SpParam>();

        public string StoredProcedureName { get; set; }

        public CurrentTaskStatus Status { get; set; }
    }
}
