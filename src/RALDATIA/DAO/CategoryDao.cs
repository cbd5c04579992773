/*
 * Reads and writes rows of the Catagory table through SqlHelper on the shop connection string.
 * Lookups select by ID, updates and inserts copy every field of a Category object into named
 * parameters, and deletes remove by ID; the write methods report success as at least one affected
 * row. Null or valueless fields of the Category are written as database NULL, not skipped, so an
 * update clears any column whose property is unset. Existence by name is handed to
 * SqlHelper.CheckExist.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using RALDATIA.Common;

namespace RALDATIA.Dao
{
    public class CategoryDao
    {
        public CategoryDao() { }
        public static String getName(string categoryId)
        {
            string strSql = "select Name  from Catagory where ID=@categoryId";
            SqlParameter[] ParmSqlparameters = {
                                                   new SqlParameter("@categoryId",categoryId)
                                               };
            // An unknown category gives an empty name.
            return Convert.ToString(SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, strSql, ParmSqlparameters));

        }
        public static DataTable getCategoryInfo(string categoryId)
        {

            string strSql = "select ID,Name,ParentId,Published,[Delete],DisplayOrder,FullName,CreateDate,CreateUser,MetaKeywords,MetaTitle,MetaDescription from Catagory where ID=@categoryId";
            SqlParameter[] ParmSqlparameters = {
                                                   new SqlParameter("@categoryId",categoryId)
                                               };
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, strSql, ParmSqlparameters);
        }
        public static DataTable getAllCateFullName()
        {

            // DISTINCT collapses categories that share a FullName, so the table holds one row per
            // distinct full name and no other column.
            string strSql = "select distinct FullName from Catagory";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, strSql);

        }
        public static bool updateCategory(Category category)
        {
            // Every column except ID is overwritten, CreateUser and CreateDate included, so
            // callers must fill the whole Category, not only the fields they mean to change.
            string strSql = "update Catagory set Name=@name,ParentId=@parentId,Published=@published,[Delete]=@delete,DisplayOrder=@displayOrder,FullName=@fullName,CreateUser=@createUser,CreateDate=@createDate,MetaKeywords=@metaKeywords,MetaTitle=@metaTitle,MetaDescription=@metaDescription where ID=@id";
            // The Value of each parameter is set by index below, so reordering this array means
            // changing those indexes too; SQL binding itself goes by parameter name.
            SqlParameter[] ParmSqlparameters = {
                                                   new SqlParameter("@id",DbType.Int32), 
                                                   new SqlParameter("@name",DbType.String),  
                                                   new SqlParameter("@parentId",DbType.Int32),  
                                                   new SqlParameter("@published",DbType.Int32),  
                                                    new SqlParameter("@delete",DbType.Int32),  
                                                    new SqlParameter("@displayOrder",DbType.Int32),  
                                                    new SqlParameter("@fullName",DbType.String),  
                                                    new SqlParameter("@createUser",DbType.String),
                                                    new SqlParameter("@createDate",DbType.DateTime),
                                                    new SqlParameter("@metaKeywords",DbType.String),    
                                                    new SqlParameter("@metaTitle",DbType.String),    
                                                    new SqlParameter("@metaDescription",DbType.String)  
                                               };
            // Id is always set and picks the row. Each other property is sent as DBNull when it is
            // null or has no value, so an unset property clears that column.
            ParmSqlparameters[0].Value = category.Id;
            ParmSqlparameters[1].Value = category.Name == null ? (object)System.DBNull.Value : (object)category.Name;
            // ParentId, Published, Delete, DisplayOrder and CreateDate are nullable and tested
            // with HasValue. The strings are tested only against null, so an empty string is
            // stored as an empty string, not NULL.
            ParmSqlparameters[2].Value = !category.ParentId.HasValue ? (object)System.DBNull.Value : (object)category.ParentId;
            ParmSqlparameters[3].Value = !category.Published.HasValue ? (object)System.DBNull.Value : (object)category.Published;
            ParmSqlparameters[4].Value = !category.Delete.HasValue ? (object)System.DBNull.Value : (object)category.Delete;
            ParmSqlparameters[5].Value = !category.DisplayOrder.HasValue ? (object)System.DBNull.Value : (object)category.DisplayOrder;
            ParmSqlparameters[6].Value = category.FullName == null ? (object)System.DBNull.Value : (object)category.FullName;
            ParmSqlparameters[7].Value = category.CreateUser == null ? (object)System.DBNull.Value : (object)category.CreateUser;
            ParmSqlparameters[8].Value = !category.CreateDate.HasValue ? (object)System.DBNull.Value : (object)category.CreateDate;
            ParmSqlparameters[9].Value = category.MetaKeywords == null ? (object)System.DBNull.Value : (object)category.MetaKeywords;
            ParmSqlparameters[10].Value = category.MetaTitle == null ? (object)System.DBNull.Value : (object)category.MetaTitle;
            ParmSqlparameters[11].Value = category.MetaDescription == null ? (object)System.DBNull.Value : (object)category.MetaDescription;

            // True when at least one row matched the ID; an unknown ID updates nothing and returns
            // false.
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, strSql, ParmSqlparameters) > 0;

        }
        public static bool addCategory(Category category)
        {
            // With no column list, SQL Server matches the eleven values to the table's columns by
            // position, so this order must follow the column order of Catagory; ID is not
            // supplied. @createDate comes before @createUser here, unlike in the parameter array,
            // which does not matter because parameters bind by name.
            string strSql = "insert into Catagory values(@name,@parentId,@published,@delete,@displayOrder,@fullName,@createDate,@createUser,@metaKeywords,@metaTitle,@metaDescription)";
            SqlParameter[] ParmSqlparameters = {
                                             new SqlParameter("@name",DbType.String),  
                                                   new SqlParameter("@parentId",DbType.Int32),  
                                                   new SqlParameter("@published",DbType.Int32),  
                                                    new SqlParameter("@delete",DbType.Int32),  
                                                    new SqlParameter("@displayOrder",DbType.Int32),  
                                                    new SqlParameter("@fullName",DbType.String),  
                                                    new SqlParameter("@createUser",DbType.String),
                                                    new SqlParameter("@createDate",DbType.DateTime),
                                                    new SqlParameter("@metaKeywords",DbType.String),    
                                                    new SqlParameter("@metaTitle",DbType.String),    
                                                    new SqlParameter("@metaDescription",DbType.String)  
                                               };
            // Same null-to-DBNull mapping as updateCategory, shifted down one index because there
            // is no @id.
            ParmSqlparameters[0].Value = category.Name == null ? (object)System.DBNull.Value : (object)category.Name;
            ParmSqlparameters[1].Value = !category.ParentId.HasValue ? (object)System.DBNull.Value : (object)category.ParentId;
            ParmSqlparameters[2].Value = !category.Published.HasValue ? (object)System.DBNull.Value : (object)category.Published;
            ParmSqlparameters[3].Value = !category.Delete.HasValue ? (object)System.DBNull.Value : (object)category.Delete;
            ParmSqlparameters[4].Value = !category.DisplayOrder.HasValue ? (object)System.DBNull.Value : (object)category.DisplayOrder;
            ParmSqlparameters[5].Value = category.FullName == null ? (object)System.DBNull.Value : (object)category.FullName;
            ParmSqlparameters[6].Value = category.CreateUser == null ? (object)System.DBNull.Value : (object)category.CreateUser;
            ParmSqlparameters[7].Value = !category.CreateDate.HasValue ? (object)System.DBNull.Value : (object)category.CreateDate;
            ParmSqlparameters[8].Value = category.MetaKeywords == null ? (object)System.DBNull.Value : (object)category.MetaKeywords;
            ParmSqlparameters[9].Value = category.MetaTitle == null ? (object)System.DBNull.Value : (object)category.MetaTitle;
            ParmSqlparameters[10].Value = category.MetaDescription == null ? (object)System.DBNull.Value : (object)category.MetaDescription;


            // A successful insert affects one row, giving true.
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, strSql, ParmSqlparameters) > 0;
        }
        public static bool delCategoryInfo(string id)
        {
            string strSql = "delete from Catagory where id=@id";
            SqlParameter[] ParmSqlparameters = {
                                                   new SqlParameter("@id",id)
                                               };
            // Returns false when no row has this id.
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, strSql, ParmSqlparameters) > 0;
        }

        public static bool IsExitCategory(string name)
        {
            // The parameter name, without @, is handed to SqlHelper.CheckExist along with the
            // table name; that helper decides how the check is built.
            SqlParameter[] ParmSqlparameters = {
                                                      new SqlParameter("name",name)
                                               };
            return SqlHelper.CheckExist("Catagory", ParmSqlparameters);
        }
    }
}
