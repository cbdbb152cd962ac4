/*
 * Gives path commands a PathParamParser from the start; because it is already non-null, InitParams
 * never swaps in a plain parser.
 */
namespace OSLoader
{
    public abstract class CommandPATH : Command
    {
        protected override ParamParser ParamParser
        {
            get { return m_clsParamParser; }
            set { m_clsParamParser = (PathParamParser)value; }
        }
        private PathParamParser m_clsParamParser = new PathParamParser();
    }
}
