/*
 * A plain data holder for one category record. Each private field is exposed through a get/set
 * property that stores and returns the value unchanged, with no checks or conversions. Any value,
 * including null, is accepted.
 */
using System;

/// <summary>
/// Declared in the global namespace, outside RALDATIA.Model.
/// </summary>
public class Category {
	private int id;
	private String name;
	/// <summary>
	/// Nullable, so a category can have no parent at all. Only this stored value links categories;
	/// no code here walks or checks the chain.
	/// </summary>
	private Nullable<int> parentId;
	private Nullable<int> published;
	private Nullable<int> delete;
	private Nullable<int> displayOrder;
	private String fullName;
	private Nullable<DateTime> createDate;
	private String createUser;
    private String metaKeywords;
    private String metaTitle;
    private String metaDescription;
    
    /// <summary>
    /// Leaves every field at its default. Id starts at 0, the strings start null and the Nullable
    /// fields start with no value.
    /// </summary>
    public Category()
    {
	}



	public int Id
	{
		get
		{
			return id;
		}
		set
		{
			id = value;
		}
	}
	
	public String Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}
	
	public Nullable<int> ParentId
	{
		get
		{
			return parentId;
		}
		set
		{
			parentId = value;
		}
	}
	
    public Nullable<int> Published
	{
		get
		{
			return published;
		}
		set
		{
			published = value;
		}
	}

    public Nullable<int> Delete
    {
        get
        {
            return delete;
        }
        set
        {
            delete = value;
        }
    }

    public Nullable<int> DisplayOrder
	{
		get
		{
			return displayOrder;
		}
		set
		{
			displayOrder = value;
		}
	}
	
	/// <summary>
	/// Stored on its own. It is not built from Name or ParentId, so callers must keep it in step
	/// themselves.
	/// </summary>
	public String FullName
	{
		get {
			return fullName;
		}
		set
		{
			fullName = value;
		}
	}
	
	public Nullable<DateTime> CreateDate
	{
		get
		{
			return createDate;
		}
		set
		{
			createDate = value;
		}
	}
	
	public String CreateUser
	{
		get
		{
			return createUser;
		}
		set
		{
			createUser = value;
		}
	}

    public String MetaKeywords
    {
        get
        {
            return metaKeywords;
        }
        set
        {
            metaKeywords = value;
        }
    }

    public String MetaTitle
    {
        get
        {
            return metaTitle;
        }
        set
        {
            metaTitle = value;
        }
    }

    public String MetaDescription
    {
        get
        {
            return metaDescription;
        }
        set
        {
            metaDescription = value;
        }
    }

}
