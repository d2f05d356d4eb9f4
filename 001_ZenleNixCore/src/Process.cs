/*
 * Records a process by executable path with product name, description, version and a three-state
 * Enabled flag. Setting Path also derives Image, the file name part, so Image has no setter of its
 * own. IsAllowed and IsBlocked read Enabled, and Export_GetHeader and Export_ConvertToLine give a
 * header and a data row whose columns must stay in the same order.
 */
using System;
using System.IO;

namespace ZenleNix.Core
{
    [Serializable()]
    public class Process : Base<Process>
    {
        //************************
        // PUBLIC PROPERTIES
        //************************

        private string _Image = "";
        public string Image
        {
            get
            {
                return _Image;
            }
        }

        private string _Path = "";
        public string Path
        {
            get
            {
                return _Path;
            }
            set
            {
                // Image is recomputed only when Path changes; for example "C:\Apps\tool.exe" gives
                // "tool.exe". As _Path starts empty, assigning "" leaves Image empty without
                // calling GetFileName.
                if (value != _Path)
                {
                    _Path = value;

                    try
                    {
                        _Image = System.IO.Path.GetFileName(_Path);
                    }
                    catch
                    {
                        // If GetFileName throws on the path, Image becomes empty while Path keeps
                        // the new value.
                        _Image = "";
                    }
                }
            }
        }

        public string ProductName { get; set; }

        public string Description { get; set; }

        public Version Version { get; set; }

        public bool? Enabled { get; set; }



        //************************
        // PUBLIC PROPERTIES
        //************************

        public bool IsAllowed
        {
            // Null counts as allowed: Enabled null or true gives true, only an explicit false
            // gives false.
            get { return ((Enabled != null && (bool)Enabled) || Enabled == null); }
        }

        public bool IsBlocked
        {
            // True only for an explicit false; with Enabled null IsAllowed is true and IsBlocked
            // false.
            get { return (Enabled != null && !(bool)Enabled); }
        }



        //************************
        // CONSTRUCTOR
        //************************

        public Process()
        {
            Init(Guid.NewGuid(), "", "", "", new Version());
        }

        public Process(string path, string productname, string description, Version version)
        {
            Init(Guid.NewGuid(), path, productname, description, version);
        }


        private void Init(Guid guid, string path, string productname, string description, Version version)
        {
            Guid = guid;
            Path = path;
            ProductName = productname;
            Description = description;
            Version = version;
            // A new process starts undecided, which IsAllowed reads as allowed.
            Enabled = null;

            Init();
        }


        public bool EqualCoreValues(Process b)
        {
            if (b == null)
            {
                return false;
            }

            Process a = this;

            // Version is compared with System.Version's value equality operator; ProductName,
            // Description and Enabled take no part.
            return a.Guid == b.Guid && a.Path == b.Path && a.Version == b.Version;
        }



        //************************
        // PUBLIC COPY METHOD(s)
        //************************


        public string Export_ConvertToLine()
        {
            string str = "";
            str += EscapedString(Image);
            str += EscapedString(Path);
            str += EscapedString(ProductName);
            str += EscapedString(Description);
            str += EscapedString(Enabled);
            str += EscapedString(Version);
            // The columns follow Export_GetHeader one for one, with Date_Created under Timestamp;
            // the last field passes false, as the header's last field does.
            str += EscapedString(Date_Created, false);

            return str;
        }


        public static string Export_GetHeader()
        {
            string str = "";
            str += EscapedString("Image");
            str += EscapedString("Path");
            str += EscapedString("ProductName");
            str += EscapedString("Description");
            str += EscapedString("Enabled");
            str += EscapedString("Version");
            str += EscapedString("Timestamp", false);

            return str;
        }

    }
}
