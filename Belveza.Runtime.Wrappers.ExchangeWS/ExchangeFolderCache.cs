/*
 * Maps folder paths to Exchange folder ids, with keys compared case-insensitively under the
 * current culture, so differently cased paths share one entry.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;

namespace Belveza.Runtime.Wrappers.ExchangeWS
{
    public class ExchangeFolderCache : Dictionary<string,FolderId>
    {
        public ExchangeFolderCache() : base(StringComparer.CurrentCultureIgnoreCase)
        {

        }
    }
}
