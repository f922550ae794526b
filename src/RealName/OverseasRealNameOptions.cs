/*
 * Inherits every RealNameAuthOptions setting unchanged; the empty constructor sets no defaults.
 */
namespace QuasaRio.Aliyun.RealName
{
    public class OverseasRealNameOptions : RealNameAuthOptions
    {
        public OverseasRealNameOptions()
        {
        }
    }
}
