/*
 * Holds one row's data: a list of layer names, a chosen layer, and three text values.
 */
using System.Collections.Generic;

namespace solvidex
{
    public class RowItem
    {
        public List<string> Layers { get; set; }
        /// <summary>
        /// Nothing here checks that this value appears in Layers.
        /// </summary>
        public string SelectedLayer { get; set; }
        public string L { get; set; }
        public string W { get; set; }
        public string T { get; set; }
    }
}
