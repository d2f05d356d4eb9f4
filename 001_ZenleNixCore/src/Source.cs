using System;
using System.Xml.Serialization;

namespace ZenleNix.Core
{
    [Serializable()]
    public class Source : Base<Source>
    {

        //************************
        // PUBLIC ENUM
        //************************

        public enum CreatorType
        {
            Manual,
            Local_Installation,
            Private_User,
            Private_Group,
            Public,
            Update_Source
        }

        public enum Owner
        {
            Global,
            INACTIVE
        }

        public enum StorageLocation
        {
            LOCAL,
            WEB,
            WEBSERVICE,
            Local,
            ExternalFile = LOCAL,
            Imported = LOCAL,
            ExternalURI = WEB
        }

        public enum UsageFilter
        {
            All,
            OnlyUsed,
            OnlyUnused
        }

        [Serializable()]
        public class Schedule
        {
            public enum Occurence
            {
                Manual,
                Hourly,
                Daily,
                Weekly,
                Monthly
            }

            public Occurence ScheduleOccurence { get; set; } = Occurence.Manual;

            [XmlIgnore]
            public bool IsManual
            {
                get { return ScheduleOccurence == Occurence.Manual; }
            }
        }


        //************************
        // PUBLIC PROPERTIES
        //************************

        public static Guid DefaultSourceGUID = new Guid("{00000000-0000-0000-0000-000000000000}");

        public static Guid UserTrainingSourceGUID = new Guid("{00000000-0000-0000-0000-000000000001}");

        public static Guid AutomaticLearningSourceGUID = new Guid("{00000000-0000-0000-0000-000000000002}");

        public string Name { get; set; }

        public string Path { get; set; }

        public string Comment { get; set; }

        public bool Enabled { get; set; }

        public bool Public { get; set; }

        public int SourceFormat { get; set; }

        public CreatorType SourceType { get; set; } = CreatorType.Manual;

        public Owner SourceOwner { get; set; } = Owner.Global;

        public StorageLocation SourceStorageLocation { get; set; } = StorageLocation.Local;

        public Schedule SourceSchedule { get; set; } = new Schedule();


        [XmlIgnore]
        public bool IsDefault
        {
            get { return Guid == DefaultSourceGUID; }
        }

        [XmlIgnore]
        public bool IsReadOnly
        {
            // The default source and those of the rule service are never deleted or edited.
            get { return IsDefault || IsExternalFromConnectNetwork; }
        }

        [XmlIgnore]
        public bool IsLocal
        {
            get { return SourceStorageLocation == StorageLocation.Local; }
        }

        [XmlIgnore]
        public bool IsExternalFromConnectNetwork
        {
            get { return SourceStorageLocation == StorageLocation.WEBSERVICE; }
        }


        //************************
        // CONSTRUCTOR
        //************************

        public Source()
        {
            Init(Guid.NewGuid(), true, "", "", "", CreatorType.Manual, Owner.Global);
        }

        public Source(CreatorType type)
        {
            Init(Guid.NewGuid(), true, "", "", "", type, Owner.Global);
        }

        public Source(Guid guid, bool enabled, string name, string path, string comment, CreatorType type, Owner owner)
        {
            Init(guid, enabled, name, path, comment, type, owner);
        }


        private void Init(Guid guid, bool enabled, string name, string path, string comment, CreatorType type, Owner owner)
        {
            Guid = guid;
            Enabled = enabled;
            Name = name;
            Path = path;
            Comment = comment;
            SourceType = type;
            SourceOwner = owner;

            Init();
        }


        //************************
        // OVERRIDE(s)
        //************************

        public override bool Equals(object obj)
        {
            if ((obj == null) || !(obj is Source))
                return false;

            return Guid == ((Source)obj).Guid;
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }
    }
}
