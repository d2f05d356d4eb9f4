/*
 * Shows the details of one log entry in a data grid. On load, the dialog binds to the given view
 * model and passes it to StatsDB_Reader.GetHttpHeaders. It then flattens a fixed list of fields
 * into attribute/value rows. Null or empty values are skipped. A multi-line value becomes one row
 * holding the attribute name, followed by unlabelled continuation rows. Both buttons only close
 * the window, and nothing is written back to the view model or the database.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using ZenleNix.Client;
using ZenleNix.Client.SQL;
using ZenleNix.Core.Helper;

namespace ZenleNix.ControlCenter
{   
    /// <summary>
    /// Interaction logic for LogEntryDialog.xaml
    /// </summary>   
    public partial class LogEntryDialog : Window
    {
        //------------
        #region Members
        //------------
        
        //-------------------------
        #region ViewModel classes
        //-------------------------
        private LogEntry_ViewModel  LogEntryVM;        
        //-----     
        #endregion
        
        private ObservableCollection<AttributeValuePair> AttributeValuePairList = new ObservableCollection<AttributeValuePair>();  //used as data grid source
        
        //--------
        public class AttributeValuePair
        {
            /// <summary>
            /// Attribute is an empty string on continuation rows that carry the later lines of a
            /// multi-line value.
            /// </summary>
            public string Attribute {get;set;}
            public string Value {get;set;}
            
            public AttributeValuePair( string attribute, string value )
            {
                Attribute = attribute;
                Value = value;
            }
        }
        //-----     
        #endregion
        
        //-----------------
        #region Constructor
        //-----------------
        
        // Convenience Constructor for editing of log entries
        public LogEntryDialog( LogEntry_ViewModel logEntryVM )
        {
            // The view model is only stored here. Data binding and the database read wait until
            // Window_Loaded, after the XAML elements exist.
            LogEntryVM = logEntryVM;            
            InitializeComponent();                    
        }
        //-----     
        #endregion
        //-----------------
        
        //---------------------
        #region Event handler
        //---------------------
        
        
        // Close Dialog
        private void OK_Click( object sender, RoutedEventArgs e )
        {
            // OK and Close behave the same way. Neither sets DialogResult, and nothing is saved.
            Close();
        }
        
        // Close Dialog
        private void Close_Click( object sender, RoutedEventArgs e )
        {
            Close();
        }
        
        
        
        private void Window_Loaded( object sender, RoutedEventArgs e )
        {            
            // Initialise Data Bindings
            this.DataContext = LogEntryVM;
            
            // Init data grid
            InitDataGrid();
        }
        
        /// <summary>
        /// Meant to run once per dialog. AttributeValuePairList is never cleared, so a second call
        /// would append a duplicate set of rows.
        /// </summary>
        private void InitDataGrid()
        {
            // Get data from db for given log entry
            using( var statsDB = new StatsDB_Reader() )
            {
                // The view model is passed by ref, so this call comes before any field is read.
                // The reads below see whatever the reader changed or replaced.
                statsDB.GetHttpHeaders( ref LogEntryVM );                 
            }           
            
            // append all in order to get a list of attribute value pairs...
            Add( Properties.Resources.General_Date, LogEntryVM.LastAccessed.ToString() );
            Add( Properties.Resources.General_Access, LogEntryVM.AccessType.ToString() );
            // Each row appears in call order. A null or empty string, such as a missing subdomain,
            // adds no row at all.
            Add( Properties.Resources.General_Subdomain, LogEntryVM.SubDomain );
            Add( Properties.Resources.General_Domain, LogEntryVM.Domain );
            Add( Properties.Resources.General_Path, LogEntryVM.Path );
            Add( Properties.Resources.General_Port, LogEntryVM.Port.ToString() );
            Add( Properties.Resources.General_Referrer, LogEntryVM.Referrer ); 
            Add( Properties.Resources.General_UserAgent, LogEntryVM.UserAgent ); 
            Add( Properties.Resources.General_ProcessName, LogEntryVM.ProcessProductName );   
            Add( Properties.Resources.General_Rule, LogEntryVM.RulePattern );
            Add( Properties.Resources.General_Sent, Converter.ConvertBytesPlain(LogEntryVM.BytesOut) );
            Add( Properties.Resources.General_Received, Converter.ConvertBytesPlain(LogEntryVM.BytesIn) );
            // Multi-line header text turns into a labelled first line followed by unlabelled rows.
            Add( Properties.Resources.General_HeaderSent, LogEntryVM.HeaderSent );
            Add( Properties.Resources.General_HeaderReceived, LogEntryVM.HeaderReceived );
            
            //Fill data grid
            LogEntryDataGrid.ItemsSource = AttributeValuePairList;
            
        }
        
        // Appends attribute value pairs
        private void Add( string attribute, string value )
        {
            // Check
            if( value == null || value == "" )
                return;
            
            // Split lines by various new line conventions
            var lines = value.Split( new[]{ "\r\n", "\n" }, System.StringSplitOptions.None ).ToList();
            
            // Add first line with attribute
            AttributeValuePairList.Add( new AttributeValuePair(attribute, lines[0]) );           
            
            // Append multiline                       
            if( lines.Count > 1 )
            {
                // Only lines after the first go through ChunksUpto(80), and each chunk becomes its
                // own unlabelled row; the first line is kept whole. A CRLF counts as one break, so
                // "a\r\nb\nc" gives the lines "a", "b" and "c", while a lone "\r" does not split.
                for( int i=1; i < lines.Count; i++ )
                {
                    // Break into 80 char chunks
                    var chunks = lines[i].ChunksUpto(80).ToList();
                    
                    // Add in order
                    foreach(string chunk in chunks)
                            AttributeValuePairList.Add( new AttributeValuePair("", chunk) );
                }
            }
        }
        
        
        
        
        //-----     
        #endregion
        //---------------------
    }
}
