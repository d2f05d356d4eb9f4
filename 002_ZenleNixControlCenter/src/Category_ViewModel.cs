/*
 * Wraps one Category for display and editing. It exposes the category's fields with change
 * notification, and validates the name through the InputValidation base class. It writes the
 * enabled flag to the rule database as soon as it is toggled. It also decides whether the category
 * passes the list's usage and name filters. RulesCount is a snapshot taken in the first
 * constructor, and FilterMatch relies on it rather than on a fresh count. Clone gives a copy whose
 * Category can be edited apart from the original.
 */
using System;
using System.Linq;

using MicroMVVM;

using ZenleNix.Core;
using ZenleNix.Client.SQL;
using ZenleNix.ControlCenter.Logic;
using ZenleNix.ControlCenter.Properties;
using ZenleNix.Client;

namespace ZenleNix.ControlCenter
{
    public class Category_ViewModel : InputValidation, ICloneable
    {
        public Category Category;

        public Category_ViewModel(Category category)
        {
            this.Category = category;
            this.LastAccessed = null;
            this.RulesCount = this.AssociatedRulesCount;
        }

        /// <summary>
        /// Used for a category that does not exist yet. RulesCount is not set here and stays 0, so
        /// a usage filter treats this category as having no rules.
        /// </summary>
        public Category_ViewModel(Category.RootType type)
        {
            this.Category = new Category(type);
            this.LastAccessed = null;
        }



        // Property Input Validation

        public bool CheckProperties()
        {
            return CheckProperty("DisplayName");
        }
        /// <summary>
        /// For "DisplayName", the name passes when it is neither null nor empty. The result and the
        /// resource message go to the base class's three-argument CheckProperty. Any other key
        /// passes with an empty message. The bool is returned so CheckProperties can report it.
        /// </summary>
        protected bool CheckProperty(string propertyKey)
        {
            bool ok = true;
            string msg = "";

            switch (propertyKey)
            {
                case "DisplayName":
                    ok = !string.IsNullOrEmpty(this.Category.Name);
                    msg = Properties.Resources.CategoryDialog_Validate_EmptyName;
                    break;
            }
            CheckProperty(propertyKey, ok, msg);
            return ok;
        }




        public Category.RootType CategoryType
        {
            get { return this.Category.CategoryType; }
        }

        /// <summary>
        /// Any root type other than local or external gives an empty string.
        /// </summary>
        public string CategoryTypeName
        {
            get
            {
                string Text = "";
                switch (this.CategoryType)
                {
                    case Category.RootType.LocalCategory:
                        Text = Properties.Resources.CategoryTypeName_Local;
                        break;
                    case Category.RootType.ExternalCategory:
                        Text = Properties.Resources.CategoryTypeName_External;
                        break;
                }
                return Text;
            }
        }



        public bool IsDefault
        {
            get { return this.Category.IsDefault; }
        }

        public bool IsLocal
        {
            get { return this.Category.IsLocal; }
        }

        public string DisplayName
        {
            get
            {
                return this.Category.Name;
            }
            set
            {
                if (value != this.Category.Name)
                {
                    this.Category.Name = value;

                    this.RaisePropertyChanged("DisplayName");
                }
                // Validation runs even when the value is unchanged, so the error state is
                // refreshed on every assignment.
                CheckProperty("DisplayName");
            }
        }

        public string Comment
        {
            get
            {
                return this.Category.Comment;
            }
            set
            {
                if (value != this.Category.Comment)
                {
                    this.Category.Comment = value;

                    this.RaisePropertyChanged("Comment");
                }
            }
        }

        public long Hits { get; set; }
        public DateTime? LastAccessed { get; set; }
        public long RulesCount { get; set; }

        public DateTime? Date_Created
        {
            get { return this.Category.Date_Created; }
        }
        public DateTime? Date_LastModified
        {
            get { return this.Category.Date_LastModified; }
        }

        public bool IsControlEnabled
        {
            get { return ServiceHelper.IsAdministrator(); }
        }
        public bool IsChecked
        {
            get
            {
                return this.Category.Enabled;
            }
            // Only a real change goes to the database. The in-memory flag is set first, then the
            // rule database is written through a short-lived writer, then the change is raised.
            set
            {
                if (this.Category.Enabled != value)
                {
                    this.Category.Enabled = value;

                    // update database entry immediately
                    using (RuleDB_Writer dbwriter = new RuleDB_Writer())
                        dbwriter.SetCategoryEnabled(this.Category.Guid, this.Category.Enabled);

                    this.RaisePropertyChanged("IsChecked");
                }
            }
        }

        /// <summary>
        /// Queried from the global rule list on each read. RulesCount, which FilterMatch uses, takes
        /// it once when the view model is made for a listed category.
        /// </summary>
        public long AssociatedRulesCount
        {
            get
            {
                return Globals.Rules.CountByCategory(this.Category.Guid);
            }
        }

        /// <summary>
        /// FilterUnused rejects categories whose RulesCount is 0. FilterUsed rejects categories
        /// with one or more rules. Any other value skips this check. For example, RulesCount 3 with
        /// FilterUsed returns false. The name check uses string.Contains, so it is case-sensitive,
        /// and an empty Filter skips it.
        /// </summary>
        public bool FilterMatch (Category.UsageFilter CategoryUsageFilter, string Filter)
        {
            switch (CategoryUsageFilter)
            {
                case Category.UsageFilter.FilterUnused:
                    if (this.RulesCount == 0)
                    {
                        return false;
                    }
                    break;
                case Category.UsageFilter.FilterUsed:
                    if (this.RulesCount > 0)
                    {
                        return false;
                    }
                    break;
            }

            if (Filter != "")
            {
                if (!this.DisplayName.Contains(Filter))
                {
                    return false;
                }
            }
            return true;
        }



        /// <summary>
        /// MemberwiseClone copies Hits, LastAccessed and RulesCount. The Category reference is then
        /// replaced with Category.Clone(), so the copy does not share the original's Category
        /// object.
        /// </summary>
        public object Clone()
        {
            Category_ViewModel CategoryNew = (Category_ViewModel)MemberwiseClone();
            CategoryNew.Category = this.Category.Clone() as Category;
            return CategoryNew;
        }
    }
}
