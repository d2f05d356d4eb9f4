/*
 * Describes a category identified by its Guid, with name, comment, an Enabled flag and a RootType
 * telling local from external. Every constructor goes through the private Init, which sets Enabled
 * to true and ends with the base Init() call. The XmlIgnore flags are worked out from Guid and
 * CategoryType on each read, and equality and hashing use the Guid alone.
 */
using System;
using System.Xml.Serialization;

namespace ZenleNix.Core
{
    [Serializable()]
    public class Category : Base<Category>
    {

        //************************
        // PUBLIC ENUM
        //************************

        public enum RootType
        {
            /// <summary>
            /// LocalCategory and ExternalCategory are aliases with the same values as Local and
            /// External, so either name compares equal.
            /// </summary>
            Local,
            External,
            LocalCategory = Local,
            ExternalCategory = External
        }

        public enum UsageFilter
        {
            /// <summary>
            /// FilterUnused carries the value of Used and FilterUsed that of Unused, so each
            /// compares equal to its paired member.
            /// </summary>
            None,
            Used,
            Unused,
            FilterUnused = Used,
            FilterUsed = Unused
        }


        //************************
        // PUBLIC PROPERTIES
        //************************

        public static Guid DefaultCategoryGUID = new Guid("{00000000-0000-0000-0000-000000000000}");

        public string Name { get; set; }

        public string Comment { get; set; }

        public bool Enabled { get; set; }

        public bool External { get; set; }


        [XmlIgnore]
        public bool IsDefault
        {
            get { return Guid == DefaultCategoryGUID; }
        }

        [XmlIgnore]
        public bool IsReadOnly
        {
            // The default category is read-only even though IsLocal is also true for it.
            get { return IsDefault || CategoryType == RootType.External; }
        }

        [XmlIgnore]
        public bool IsLocal
        {
            // IsDefault wins over CategoryType: a default category with CategoryType External
            // still counts as local, and so is not IsExternal.
            get { return IsDefault || CategoryType == RootType.Local; }
        }

        [XmlIgnore]
        public bool IsExternal
        {
            get { return !IsLocal; }
        }


        public RootType CategoryType { get; set; } = RootType.Local;



        //************************
        // CONSTRUCTOR
        //************************

        public Category()
        {
            Init(Guid.NewGuid(), "", "", RootType.Local);
        }

        public Category( RootType type)
        {
            Init(Guid.NewGuid(), "", "", type);
        }

        public Category(Guid guid, string name = "", string comment = "")
        {
            Init(guid, name, comment, RootType.Local);
        }

        public Category(string name, string comment)
        {
            Init(Guid.NewGuid(), name, comment, RootType.Local);
        }


        private void Init(Guid guid, string name = "", string comment = "", RootType type = RootType.Local)
        {
            Guid = guid;
            Enabled = true;
            Name = name;
            Comment = comment;
            CategoryType = type;

            Init();
        }


        //************************
        // OVERRIDE(s)
        //************************

        public override bool Equals(object obj)
        {
            // Two categories with one Guid are equal whatever their names; GetHashCode uses the
            // same Guid so hashed collections agree.
            if ((obj == null) || !(obj is Category))
                return false;

            return Guid == ((Category)obj).Guid;
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }
    }
}
