/*
 * Holds a document identifier and its print entries, where each entry pairs a template URL with
 * named field values.
 */
using System.Collections.Generic;

namespace EltaRia.Interface
{
    public class CainiaoTemplete
    {
        public string documentID { get; set; }
        public List<PrintInfo> contents { get; set; }

        public class PrintInfo
        {
            public string templateURL { get; set; }
            public Dictionary<string,object> data { get; set; }
        }
    }
}
