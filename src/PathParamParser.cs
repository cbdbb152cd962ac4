/*
 * Extends ParamParser for path parameters: block expansion runs first, then the target turns the
 * expanded text into a full path.
 */
namespace OSLoader
{
    // *******************************************************************************
    // * Class: PathParamParser
    // **
    // * Description: 
    // **
    // * Notes:   
    // **
    // * History: 
    // * 
    // *******************************************************************************
    public class PathParamParser : ParamParser
    {
        // ***************************************************************************
        // * Parse  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        public override string Parse(string strInputParam, ITarget ifTarget)
        {
            // Blocks such as [DIR SOURCE] must be replaced first; otherwise ExpandFullPath would
            // receive the raw bracketed text.
            strInputParam = base.Parse(strInputParam, ifTarget);
            
            return ifTarget.ExpandFullPath(strInputParam);
        }
    }
}
