/*
 * Holds an owner's Guid, name, comment and a second PrivateGuid. CreateNewOwner replaces both
 * Guids with new values, while the Guid constructor sets only the public one. IsIdentical compares
 * Guid alone, so PrivateGuid plays no part, and other must not be null.
 */
using System;
using System.Xml.Serialization;

namespace ZenleNix.Core
{
    public class Owner : Base<Owner>
    {
        public string Name { get; set; }

        public string Comment { get; set; }


        public Guid PrivateGuid { get; set; }



        public Owner()
        {
        }

        public Owner(Guid guid, string name = "", string comment = "")
        {
            Guid = guid;
            Name = name;
            Comment = comment;

        }

        public void CreateNewOwner(string name = "", string comment = "")
        {
            Guid = Guid.NewGuid();
            PrivateGuid = Guid.NewGuid();
            Name = name;
            Comment = comment;
        }

        public bool IsIdentical(Owner other)
        {
            return Guid == other.Guid;
        }

    }
}
