namespace OSLoader
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Globalization;

    // *******************************************************************************
    // * Class: ParamParser
    // **
    // * Description: InputParam string block convertor
    // **
    // * Notes:
    // *  Block- a string of chars surrounded by [ and ]
    // *  A Block consists of a [ParameterName and [Arguments]
    // **
    // *  Replacement rules:
    // *  Parameters:  Arguments:
    // *  
    // *  ID      :  (none)
    // *  DATE    :  [FormatChar].
    // *  DIR     :  SOURCE, TARGET, INSTALL
    // **
    // * History: 
    // * 
    // *******************************************************************************
    public class ParamParser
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
        public virtual string Parse(string strInputParam, ITarget ifTarget)
        {
            // Virtual so that PathParamParser can add path resolution after the blocks are
            // expanded.
            string strLocalParam = ExpandBlocks(strInputParam, ifTarget);
            
            return strLocalParam;
        }
        
        // ***************************************************************************
        // * ExpandBlocks  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        private string ExpandBlocks(string strInputParam, ITarget ifTarget)
        {
            StringBuilder clsResultParam = new StringBuilder();

            // Expand input string
            for(int i = 0; i < strInputParam.Length; i++ )
            {
                char chChar = strInputParam[i];

                // current char is begining of a Block exapnd it
                if (chChar == '[')
                {
                    // get block id, read id
                    string strBlockID = string.Empty;
                    // The block ID runs up to the first space or ']', e.g. "[DATE yyMMdd]" gives
                    // ID "DATE" and argument "yyMMdd".
                    while (++i < strInputParam.Length && !(strInputParam[i] == ' ' || strInputParam[i] == ']'))
                    {
                        strBlockID += strInputParam[i];
                    }

                    // get block arg
                    string strBlockArg = string.Empty;
                    // An argument is read only when the ID ended at a space; it runs to ']', and a
                    // missing ']' takes everything to the end of the input.
                    if (i < strInputParam.Length && strInputParam[i] == ' ')
                    {
                        while (++i < strInputParam.Length && strInputParam[i] != ']')
                        {
                            strBlockArg += strInputParam[i];
                        }
                    }
                    
                    // replace block with its value
                    clsResultParam.Append(GetBlockValue(strBlockID, strBlockArg, ifTarget));
                    // Here i sits on the closing ']' (or past the end), so continue lets the for
                    // loop move past it without copying it.
                    continue;
                }

                // replace char verbatim
                clsResultParam.Append(strInputParam[i]);
            }

            return clsResultParam.ToString();
        }

        // ***************************************************************************
        // * GetBlockValue  
        // **
        // * Descripton: 
        // **
        // * Notes:   
        // **
        // * History: 
        // *
        // ***************************************************************************
        private static string GetBlockValue(string strBlockID, string strBlockArg, ITarget ifTarget)
        {
            // IDs are matched with case: "[id]" is not the same as "[ID]", and an unknown ID
            // expands to nothing.
            switch (strBlockID)
            {
                case "ID":
                {
                    return ifTarget.GetDeviceID();
                }

                case "DATE":
                {
                    // Every format character except 'M' is made lower case, because "MM" is month
                    // and "mm" is minute; e.g. "YYMMDD" becomes "yyMMdd".
                    StringBuilder strFormatDate = new StringBuilder(strBlockArg);

                    for (int i = 0; i < strBlockArg.Length; i++)
                    {
                        if (strBlockArg[i] != 'M')
                        {
                            strFormatDate[i] = strBlockArg[i].ToString(CultureInfo.InvariantCulture).ToLower().First();
                        }
                        else
                        {
                            strFormatDate[i] = strBlockArg[i];
                        }
                    }

                    // Uses the current culture and local time, and an invalid format string throws
                    // FormatException.
                    return DateTime.Now.ToString(strFormatDate.ToString());
                }

                case "DIR":
                {
                    switch (strBlockArg)
                    {
                        // The trailing backslash lets scripts put a file name straight after the
                        // block.
                        case "INSTALL": return Path.GetDirectoryName(Program.ExecutablePath) + @"\";
                        case "SOURCE":  return ifTarget.GetSourceRoot();
                        case "TARGET":  return ifTarget.GetDestinationRoot();
                        default:        return string.Empty;
                    }
                }

                default:
                {
                    return string.Empty;
                }
            }
        }
    }
}
