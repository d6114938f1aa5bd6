using GARVATRO.Database;

namespace FenvaRio
{
    //----------------------------------
    //	DUDataSource, used for reading elements in combobox (used for operating on data stored to database)
    //----------------------------------
    class DUDataSource
    {
        /// <summary>
        /// Only carries paths and a display name; nothing in this class reads the database.
        /// </summary>
        public string DataRoot { get; set; }
        public string ConfigRoot { get; set; }
        public string DatabasePath { get; set; }
        public string Name { get; set; }
    }
}
