/*
 * Holds a creation time and a database version string.
 */
using System;

namespace dalnoRio.DB.Model
{
    public class DalnoRioMetaData
    {
        public DateTime Created { get; set; }
        public String DbVersion { get; set; }
    }
}
