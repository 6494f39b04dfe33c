/*
 * Base for table cleanup jobs: each has a Name, a cutoff date in MinDateTime, a cleanup step and a
 * health check.
 */
using System;

namespace lanrilin.DataClear
{
    public abstract class AbstractDataClear
    {
        public string Name { get; set; }

        public DateTime MinDateTime { get; set; }

        public abstract void Execute();

        public abstract bool HealthCheck();
    }
}
