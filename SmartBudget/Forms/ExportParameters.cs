/*
 * Value type bundling export settings: date bounds and a flag held as strings, document types, and
 * three string arrays.
 */
using System.Collections.Specialized;

namespace LanvoNo.SmartBudget.Forms
{
    struct ExportParameters
    {
        public string beginDate;
        public string endDate;
        public string notCreateEmptyFiles;
        public StringCollection documentTypes;
        public string[] links;
        public string[] selectionNames;
        public string[] rowFilters;
    }
}
