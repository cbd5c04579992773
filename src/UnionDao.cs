using RALDATIA.Common;
using System.Data.SqlClient;

/// <summary>
/// 联盟开关
/// </summary>
public class UnionDao
{

}
