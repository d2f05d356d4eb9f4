/*
 * Describes a user agent entry: a match Pattern with name, version, comment and a Blocked flag
 * that Init sets to false. All three constructors go through Init, which ends with the base Init()
 * call. IsMatch hands the header text and Pattern to StringEx.IsMatch together with the characters
 * '?' and '*'; Blocked is not consulted there.
 */
using ZenleNix.Core.Helper;
using System;
using System.Xml.Serialization;

namespace ZenleNix.Core
{
    public class UserAgent : Base<UserAgent>
    {
        //************************
        // PUBLIC PROPERTIES
        //************************

        public string Pattern { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public string Version { get; set; }


        public bool Blocked { get; set; }


        [XmlIgnore]
        public string DisplayName
        {
            get
            {
                // Returns Name unchanged; XmlIgnore keeps it out of serialized output.
                return Name;
            }
        }



        //************************
        // CONSTRUCTOR
        //************************


        public UserAgent()
        {
            Init(Guid.NewGuid(), "", "", "", "");
        }

        public UserAgent(string pattern, string name)
        {
            // Version and Comment start empty with this form.
            Init(Guid.NewGuid(), pattern, name, "", "");
        }

        public UserAgent(Guid guid, string pattern="", string name="", string version="", string comment="")
        {
            Init(guid, pattern,name,version,comment);
        }


        private void Init(Guid guid, string pattern = "", string name = "", string version = "", string comment = "")
        {
           
            Guid = guid;
            Pattern = pattern;
            Name = name;
            Version = version;
            Comment = comment;

            Blocked = false;


            Init();
        }


        //************************
        // PUBLIC FUNCTIONS
        //************************

        public bool IsMatch(string httpUserAgent)
        {
            return StringEx.IsMatch(httpUserAgent, Pattern, '?', '*');
        }

    }
}
