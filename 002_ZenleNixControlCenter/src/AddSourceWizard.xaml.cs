using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenleNix.Client;
using ZenleNix.ControlCenter.Logic;
using ZenleNix.Core;

namespace ZenleNix.ControlCenter
{
    /// <summary>
    /// Interaction logic for AddSourceWizard.xaml: a rules file, a web address or a local source
    /// known by its ID, with a name and an update schedule.
    /// </summary>
    public partial class AddSourceWizard : Window
    {
        //------------
        #region Members
        //------------

        private Source_EditViewModel SourceEditVM = new Source_EditViewModel();

        private bool IsAddingItem;
        private Action<Source_EditViewModel, bool> OnSuccess;

        //-----
        #endregion

        //-----------------
        #region Constructor
        //-----------------

        // A null source adds a new one; a listed source is edited as a clone, so closing without
        // OK leaves it as it was.
        public AddSourceWizard( Source_ViewModel sourceVM )
        {
            IsAddingItem = ( sourceVM == null );
            if( sourceVM != null )
                SourceEditVM.SourceVM = (Source_ViewModel)sourceVM.Clone();

            InitializeComponent();

            DataContext = SourceEditVM;
            ScheduleComboBox.ItemsSource = Enum.GetValues( typeof(Source.Schedule.Occurence) );
            LocationInputBox.Text = SourceEditVM.Source.Path;
            DisplayNameInputBox.Text = SourceEditVM.DisplayName;

            var location = SourceEditVM.SourceStorageLocation;
            ExternalFile.IsChecked = ( location == Source.StorageLocation.ExternalFile );
            ExternalURI.IsChecked = ( location == Source.StorageLocation.ExternalURI );
            Local.IsChecked = ( location == Source.StorageLocation.Local );
        }

        /// <summary>
        /// The callback runs on OK and writes the source; the wizard itself saves nothing.
        /// </summary>
        public void UpdateOnSucess( Action<Source_EditViewModel, bool> onSuccess )
        {
            OnSuccess = onSuccess;
        }

        //-----
        #endregion

        //---------------------
        #region Event handler
        //---------------------

        private void StorageLocation_Checked( object sender, RoutedEventArgs e )
        {
            SourceEditVM.SourceStorageLocation = (Source.StorageLocation)Enum.Parse( typeof(Source.StorageLocation), (string)((RadioButton)sender).Tag );
        }

        private void Browse_Click( object sender, RoutedEventArgs e )
        {
            string filename = ImportExport.BrowseForImportDialog();
            if( filename.Length > 0 )
            {
                LocationInputBox.Text = filename;
                ExternalFile.IsChecked = true;
            }
        }

        // Apply and Close
        private void OK_Click( object sender, RoutedEventArgs e )
        {
            // The location text goes through the property of the chosen kind, whose check then
            // applies: an existing file, a valid URI or a Guid.
            switch( SourceEditVM.SourceStorageLocation )
            {
                case Source.StorageLocation.ExternalFile:
                    SourceEditVM.SourcePath = LocationInputBox.Text;
                    break;
                case Source.StorageLocation.ExternalURI:
                    SourceEditVM.SourceURI = LocationInputBox.Text;
                    break;
                case Source.StorageLocation.Local:
                    SourceEditVM.SourceID = LocationInputBox.Text;
                    break;
            }
            SourceEditVM.DisplayName = DisplayNameInputBox.Text;
            SourceEditVM.CheckProperties();

            if( SourceEditVM.HasErrors )
            {
                ErrorText.Text = string.Join( "\n", SourceEditVM.GetErrors( null ).Cast<string>() );
                return;
            }

            // A new rules file or web list brings its rules now: checked, then imported from the
            // same download with its categories named after the source. The source row is written
            // by the import, so the caller's InsertUserSource finds it and adds no second one.
            if( IsAddingItem && SourceEditVM.SourceStorageLocation != Source.StorageLocation.Local )
            {
                try
                {
                    var re = new RulesExchange();
                    re.CheckSource( SourceEditVM.Source );
                    re.OverrideNameAndCommentOfCategories( SourceEditVM.Source.Name, SourceEditVM.Source.Comment );
                    re.ImportSource( SourceEditVM.Source, true );
                }
                catch( RulesExchange.SourceAlreadyExists_Exception )
                {
                    ErrorText.Text = Properties.Resources.ImportFile_Msg_Exception_SourceAlreadyExists;
                    return;
                }
                catch
                {
                    ErrorText.Text = Properties.Resources.ImportFile_Msg_Error;
                    return;
                }
            }

            OnSuccess?.Invoke( SourceEditVM, IsAddingItem );
            DialogResult = true;
            Close();
        }

        // Close Dialog
        private void Close_Click( object sender, RoutedEventArgs e )
        {
            Close();
        }

        //-----
        #endregion
    }
}
