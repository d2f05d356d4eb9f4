/*
 * Backs the form that creates or edits a source, wrapping the Source held by the SourceVM field.
 * SourcePath, SourceURI and SourceID are three views of the same Source.Path; the storage location
 * decides which of them is really checked, and the checks for other locations pass. Each text
 * setter writes only a changed value but validates on every call, so the error state refreshes
 * even when the same text is entered again. CheckProperty passes each result and message to the
 * inherited three-argument overload, and CheckProperties runs all four checks.
 */
using MicroMVVM;
using System;
using System.IO;
using ZenleNix.Core;
using ZenleNix.Client;
using ZenleNix.Client.SQL;
using ZenleNix.ControlCenter.Logic;

namespace ZenleNix.ControlCenter
{
    public class Source_EditViewModel : InputValidation
    {
        public Source_ViewModel SourceVM = new Source_ViewModel();
        /// <summary>
        /// Read through SourceVM on each access, so assigning a new SourceVM switches every
        /// property below to that source.
        /// </summary>
        public Source Source { get { return SourceVM.Source; } }


        //////////////////////////
        #region Properties
        //////////////////////////


        public String SourcePath
        {
            get
            {
                return Source.Path;
            }
            set
            {
                if (value != Source.Path)
                {
                    Source.Path = value;
                    RaisePropertyChanged("SourcePath");
                }

                // The SourcePath check can fail only for an external file, so a local source
                // always reaches this branch. There the path text doubles as the identifier: text
                // that parses as a Guid becomes the source's Guid through SourceVM.GUID, which
                // raises its own change notice, and any other text leaves the Guid as it was.
                if (CheckProperty("SourcePath"))
                {
                    if (SourceStorageLocation == Source.StorageLocation.Local)
                    {
                        Guid guid;
                        if (Guid.TryParse(SourcePath, out guid))
                        {
                            SourceVM.GUID = guid;
                        }
                    }
                }
            }
        }

        public String SourceURI
        {
            get
            {
                return Source.Path;
            }
            set
            {
                if (value != Source.Path)
                {
                    Source.Path = value;
                    RaisePropertyChanged("SourceURI");
                }
                CheckProperty("SourceURI");
            }
        }

        public String SourceID
        {
            get
            {
                return Source.Path;
            }
            set
            {
                if (value != Source.Path)
                {
                    Source.Path = value;
                    RaisePropertyChanged("SourceID");
                }

                // For a local source this check fails unless the text parses as a Guid. When the
                // text does parse, the value is written to Source.Guid directly, with no GUID
                // change notice. For other locations the check passes, and TryParse alone decides
                // whether the Guid changes.
                if (CheckProperty("SourceID"))
                {
                    Guid guid;
                    if (Guid.TryParse(SourcePath, out guid))
                    {
                        Source.Guid = guid;
                    }
                }
            }
        }

        public String DisplayName
        {
            get
            {
                return Source.Name;
            }
            set
            {
                if (value != Source.Name)
                {
                    Source.Name = value;
                    RaisePropertyChanged("DisplayName");
                }
                CheckProperty("DisplayName");
            }
        }

        public Source.StorageLocation SourceStorageLocation
        {
            get
            {
                return Source.SourceStorageLocation;
            }
            set
            {
                // Changing the location runs no check, so errors shown for the path reflect the
                // old location until CheckProperty or CheckProperties runs again.
                if (value != Source.SourceStorageLocation)
                {
                    Source.SourceStorageLocation = value;
                    RaisePropertyChanged("SourceStorageLocation");
                }
            }
        }

        public Source.Schedule.Occurence SourceScheduleOccurence
        {
            get
            {
                return Source.SourceSchedule.ScheduleOccurence;
            }
            set
            {
                if (value != Source.SourceSchedule.ScheduleOccurence)
                {
                    Source.SourceSchedule.ScheduleOccurence = value;
                    RaisePropertyChanged("SourceScheduleOccurence");
                }
            }
        }


        #endregion


        //////////////////////////
        #region InputValidation
        //////////////////////////


        public bool CheckProperties()
        {
            // Uses &= rather than && so that every check runs and every property gets its error
            // state, even after an earlier one fails.
            bool inputOK = true;

            inputOK &= CheckProperty("SourcePath");
            inputOK &= CheckProperty("SourceURI");
            inputOK &= CheckProperty("SourceID");
            inputOK &= CheckProperty("DisplayName");

            return inputOK;
        }

        public bool CheckProperty(string propertyKey)
        {
            bool inputOK = true;
            string errorMessage = "";

            switch (propertyKey)
            {
                case "SourcePath":
                    if (SourceStorageLocation == Source.StorageLocation.ExternalFile)
                    {
                        // File.Exists returns false for a null, empty or missing path, so an empty
                        // path fails this check.
                        inputOK = File.Exists(SourcePath);
                        errorMessage = Properties.Resources.AddSourceWizard_Validate_InvalidPath;
                    }
                    break;
                case "SourceURI":
                    if (SourceStorageLocation == Source.StorageLocation.ExternalURI)
                    {
                        inputOK = DomainPath.IsValidURI(SourcePath);
                        errorMessage = Properties.Resources.AddSourceWizard_Validate_InvalidURI;
                    }
                    break;
                case "SourceID":
                    if (SourceStorageLocation == Source.StorageLocation.Local)
                    {
                        Guid guid;
                        // Empty text, or text that is not in a Guid format, fails this check, and
                        // the WrongID message is reported.
                        inputOK = (string.IsNullOrEmpty(SourcePath) == false) && Guid.TryParse(SourcePath, out guid);
                        errorMessage = Properties.Resources.AddSourceWizard_Validate_WrongID;
                    }
                    break;
                case "DisplayName":
                    if (string.IsNullOrEmpty(SourceVM.DisplayName) == true)
                    {
                        inputOK = false;
                        errorMessage = Properties.Resources.AddSourceWizard_Validate_DisplayName_Null;
                    }
                    else
                    {
                        // A source with the same name passes only if it is the one being edited,
                        // matched by Guid. Keeping a source's current name therefore succeeds,
                        // while taking another source's name fails.
                        Source source = Globals.Sources.Find(p => p.Name == SourceVM.DisplayName);
                        if ((source != null) && (source.Guid != Source.Guid))
                        {
                            inputOK = false;
                            errorMessage = Properties.Resources.AddSourceWizard_Validate_DisplayName_AlreadyExists;
                        }
                    }
                    break;
                default:
                    break;
            }

            // Reached for every key, including unknown ones, which are passed on as valid with an
            // empty message.
            CheckProperty(propertyKey, inputOK, errorMessage);

            return inputOK;
        }


        #endregion
    }
}
