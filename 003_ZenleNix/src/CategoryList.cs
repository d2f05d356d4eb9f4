using System;
using System.Collections.Generic;
using ZenleNix.Client.SQL;
using ZenleNix.Core;
using ZenleNix.Client;

namespace ZenleNix
{
  /// <summary>
  /// In-memory mirror of the categories table; the methods below keep list and database in step.
  /// </summary>
  public class CategoryList : System.Collections.Generic.List<Category>
  {

    public void Init()
    {
      try
      {
        Log.Info("Connecting to database for reading categories...");
        using (var rdr = new RuleDB_Reader())
        {
          var categoriesFromDB = rdr.GetCategoriesFromDB();

          // Clearing comes after the read, so a failed read keeps the old contents.
          Clear();
          this.AddRange(categoriesFromDB);
        }
      }
      catch (Exception)
      {
        //Ignore all errors here and continue startup if categories are not available
      }
    }

    /*
    * Finds first category in category list that is declared as default
    */

    public Category GetDefault()
    {
      return this.Find(p => p.IsDefault);
    }

    public Category GetByGUID(Guid GUID)
    {
      var result = this.Find(p => p.Guid == GUID);
      // An unknown GUID falls back to the default category, so callers get null only when there is
      // no default either.
      return result ?? GetDefault();
    }

    /* Check if Category is enabled or not
     * 
     */
    public bool IsEnabled(Guid GUID)
    {
      // With the default fallback, an unknown GUID reports whether the default category is
      // enabled.
      var result = this.GetByGUID(GUID);
      return result != null && result.Enabled;
    }    

    /* Count rules that use this category
     * 
     */

    long AssociatedRulesCount(Guid GUID)
    {
      return Globals.Rules.CountByCategory(GUID);
    }

    /* Return rules that use this category
     * 
     */
    public List<Rule> AssociatedRules(Guid GUID)
    {
      return Globals.Rules.GetRulesByCategory(GUID);
    }

    /*
     * Try to add a new category to the list and also to the database.
     * Return false, if Category could not be added.
    */
    public bool TryAddUserCategory(Category newCategory, bool checkValidityOnly)
    {
      // Only the GUID is checked, so two categories may share a name.
      var existingCategory = this.Find(p => (p.Guid == newCategory.Guid));

      if (existingCategory != null)
        return false; //Category already exists

      if (!checkValidityOnly)
      {
        using (var wr = new RuleDB_Writer())
        {
          // The database row is written before the list entry, so a failed insert leaves the list
          // unchanged.
          wr.InsertCategory(newCategory);
        }
        Add(newCategory);
      }
      return true;
    }

    /*
     * Find or create new category by name and return it
    */
    public Category AddUserCategory(string Name, string Comment)
    {
      Category cat;

      //First search for the default entry
      if (Name.Length == 0)
        return this.Find(p => (p.IsDefault));

      // The name compare is ordinal and case-sensitive.
      cat = this.Find(p => (p.Name == Name));
      if (cat != null)
        return cat;

      //We have to add a new category
      cat = new Category(Name, Comment);
      using (var wr = new RuleDB_Writer())
      {
        wr.InsertCategory(cat);
      }
      Add(cat);
      return cat;
    }

    public void UpdateUserCategory(Category category)
    {
      using (var wr = new RuleDB_Writer())
      {
        wr.UpdateCategory(category);
      }
    }
    


    public bool EditCategory(Guid GUID, string Name, string Comment)
    {
      //Category exists, edit Name and Comment and update in DB
      Category category = this.Find(p => p.Guid == GUID);
      if (category != null)
      {
        category.Name = Name;
        category.Comment = Comment;
        category.Date_LastModified = DateTime.Now;
        using (var wr = new RuleDB_Writer())
        {
          wr.UpdateCategory(category);
        }
        return true;
      }
      return false;
    }

    /*
     * Remove category and also all rules which are using this category! Will do a database update
     */
    public bool RemoveCategory(Guid GUID)
    {
      // Looked up by its own GUID, not through GetByGUID, so an unknown GUID removes nothing.
      Category category = this.Find(p => p.Guid == GUID);
      if (category != null)
      {
        // Rules go first so that none are left pointing at the deleted category.
        List<Rule> removeRules = AssociatedRules(category.Guid);
        foreach (Rule rule in removeRules)
          Globals.Rules.DeleteUserRule(rule);

        Remove(category);
        using (var wr = new RuleDB_Writer())
        {
          wr.DeleteCategory(category);
        }
        return true;
      }
      return false;
    }

    public void RemoveCategories(List<Category> categoryList)
    {
      if (categoryList == null)
        throw new Exception("List of categories must not be null");

      List<Rule> removeRules = new List<Rule>();
      List<Category> deletableCategories = new List<Category>();
      
      
      foreach (Category category in categoryList)
      {
        // Rules are removed even for read-only categories, which themselves are kept.
        removeRules.AddRange(AssociatedRules(category.Guid));
        if (!category.IsReadOnly) // Read-only categories are not deleted
          deletableCategories.Add(category);
      }

      Globals.Rules.DeleteUserRules(removeRules);
      
      using (var wr = new RuleDB_Writer())
      {
        wr.DeleteCategories(deletableCategories);
      }        
      foreach (Category category in deletableCategories)
        Remove(category);

    }


    /* This function adds a new category with its GUID to the category list.
     * It does not add or modify stored categories in the database */

    public Category AddCategory(Guid GUID, string Name, string Comment)
    {
      /*Check if GUID already exists*/
      Category category = this.Find(p => p.Guid == GUID);
      if (category == null)
      {
        category = new Category(GUID, Name, Comment);
        Add(category);
      }
      return category;
    }


    public Category FindCategoryWithSameNameAndComment(string Name, string Comment)
    {
      return this.Find(p => ((p.Name == Name) &&
                              (p.Comment == Comment)));
    }

  }
}
