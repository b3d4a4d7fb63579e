using System.Security.Cryptography.X509Certificates;

namespace Belveza.Diagnostics.Loggers.Log4j
{
    //<!-- Options: ALL, DEBUG, INFO, WARN, ERROR, FATAL, OFF, TRACE -->

    public enum Log4jLogLevel { ALL, DEBUG, ERROR, FATAL, INFO, OFF,TRACE, WARN  }
}
