using System.Windows;
using System.Windows.Input;
using ZenleNix.Client;
using ZenleNix.Core;

namespace ZenleNix.ControlCenter
{
    /// <summary>
    /// Interaction logic for CategoryDialog.xaml
    /// </summary>
    public partial class CategoryDialog : Window
    {
        //------------
        #region Members
        //------------
        
        //-------------------------
        #region ViewModel classes
        //-------------------------
        private Category_ViewModel      CategoryVM;
        //-----     
        #endregion
        //-------------------------
        
        private bool    IsAddingItem;
       
        //-----     
        #endregion
        
        //-----------------
        #region Constructor
        //-----------------
        
        // Convenience Constructor for Adding/Editing  of user categories
        public CategoryDialog( bool isAddingItem, Category category = null )
        {
            // A null category means a new one: the view model starts empty and nothing is cloned.
            if( category == null )
            {
                CategoryVM      = new Category_ViewModel(Category.RootType.LocalCategory); 
                IsAddingItem    = isAddingItem;

            }
            else
            {
                // Clone
                // The view model edits the result of Clone(), not the caller's object, so closing
                // without OK leaves the passed category as it was.
                Category clone  = category.Clone() as Category;
                CategoryVM      = new Category_ViewModel( clone ); 
                IsAddingItem    = isAddingItem;
            }
             
            // Title is set after InitializeComponent so that any title from the XAML cannot
            // replace it.
            InitializeComponent();
            
            // isAddingItem alone picks the title and whether ProcessCategory adds or updates; it does
            // not depend on whether a category was passed.
            Title =  (IsAddingItem)? Properties.Resources.CategoryDialog_Title_Add :
                                     Properties.Resources.CategoryDialog_Title_Edit;
        }
        //-----     
        #endregion
        //-----------------
        
        //---------------------
        #region Event handler
        //---------------------
        
        // Apply and Close
        private void OK_Click( object sender, RoutedEventArgs e )
        {
            // add/edit and save category
            if( ProcessCategory() == true )
            {
                // Setting DialogResult throws InvalidOperationException unless the dialog was
                // opened with ShowDialog.
                DialogResult = true;
                Close();
            }
        }
        
        // Close Dialog
        private void Close_Click( object sender, RoutedEventArgs e )
        {
            // Closing here saves nothing and leaves DialogResult unset for the caller.
            Close();
        }
        
        private void Window_Loaded( object sender, RoutedEventArgs e )
        {  
            // Initialise Data Bindings
            this.DataContext = CategoryVM;
            // The caret goes after the current text, so an edited name can be extended straight
            // away.
            CategoryInputBox.CaretIndex = CategoryInputBox.Text.Length; 
            FocusManager.SetFocusedElement( this, CategoryInputBox );
        }
        //-----     
        #endregion
        //---------------------
        
        //---------------------
        #region Helper Methods
        //---------------------
        
        // helper methods to ease testing of business logic
        private bool ProcessCategory()
        {
            // Check view-data rules
            CategoryVM.CheckProperties();
            
            // On validation errors the dialog stays open, nothing is saved, and focus returns to
            // the input box.
            if( CategoryVM.HasErrors == true )
            {
                FocusManager.SetFocusedElement( this, CategoryInputBox );
                return false;
            }
            
            // Set last modified
            CategoryVM.Category.SetLastModified();
            
            // Add new user category to db
            if( IsAddingItem == true )
            {
                Log.Debug( "Add user category to DB" );
                Globals.Categories.TryAddUserCategory( CategoryVM.Category, false );
            }
            // Update existing category in db
            else
            {
                Log.Debug( "Update user category in DB" );
                Globals.Categories.UpdateUserCategory( CategoryVM.Category );
            }
            // True tells OK_Click to set DialogResult and close; the return value of
            // TryAddUserCategory is not passed on.
            return true;
        }
        //-----     
        #endregion
    }
}
