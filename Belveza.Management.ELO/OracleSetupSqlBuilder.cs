/*
 * Accepts OracleSetupOptions in its constructor but stores nothing from them.
 */
namespace Belveza.Management.ELO
{
    public class OracleSetupSqlBuilder
    {
        public OracleSetupSqlBuilder(OracleSetupOptions options)
        {


        }
    }
}
