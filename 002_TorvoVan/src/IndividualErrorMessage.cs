/*
 * Holds one error's title together with its list of detail lines.
 */
using System.Collections.Generic;


namespace TorvoVan
{
    public struct IndividualErrorMessage
    {
        public string ErrorTitle;
        public List<string> ErrorDetail;
    }//Struct
}//namespace
