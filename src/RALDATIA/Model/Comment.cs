using System;


namespace RALDATIA.Model{

	/// <summary>
	/// Comment 的摘要说明。
	/// </summary>
	public class Comment
	{
        
		/// <summary>
		/// Holds one product comment row. Each property maps to the column named in its summary,
		/// for example UserID to CLIENT_ID.
		/// </summary>
		public Comment()
		{
			
		}
		
		/// <summary>
		/// 序列号
		 /// Comment_ID
		/// </summary>
		private int commentID;
		public int CommentID
		{
			get{return commentID;}
			set{commentID=value;}
		}
		/// <summary>
		/// 商品代码
		 /// PRODUCT_ID
		/// </summary>
		private string productID;
		public string ProductID
		{
			get{return productID;}
			set{productID=value;}
		}
		/// <summary>
		/// 标题
		 /// TITLE
		/// </summary>
		private string title;
		public string Title
		{
			get{return title;}
			set{title=value;}
		}
		/// <summary>
		/// 评论内容
		 /// CONTENT
		/// </summary>
		private string content;
		public string Content
		{
			get{return content;}
			set{content=value;}
		}
		/// <summary>
		/// 商品评分
		 /// Score1
		/// </summary>
		private int score1;
		/// <summary>
		/// Score1 to Score5 are five separate ratings whose meanings are given in their summaries.
		/// No range is checked here.
		/// </summary>
		public int Score1
		{
			get{return score1;}
			set{score1=value;}
		}
		/// <summary>
		/// 服务评分
		 /// Score2
		/// </summary>
		private int score2;
		public int Score2
		{
			get{return score2;}
			set{score2=value;}
		}
		/// <summary>
		/// 速度评分
		 /// Score3
		/// </summary>
		private int score3;
		public int Score3
		{
			get{return score3;}
			set{score3=value;}
		}
		/// <summary>
		/// 滿意评分
		 /// Score4
		/// </summary>
		private int score4;
		public int Score4
		{
			get{return score4;}
			set{score4=value;}
		}
		/// <summary>
		/// 质量评分
		 /// Score5
		/// </summary>
		private int score5;
		public int Score5
		{
			get{return score5;}
			set{score5=value;}
		}
		/// <summary>
		/// 评论时间
		 /// CREATE_TIME
		/// </summary>
		private DateTime createTime;
		public DateTime CreateTime
		{
			get{return createTime;}
			set{createTime=value;}
		}
		/// <summary>
		/// 用户ID
		 /// CLIENT_ID
		/// </summary>
		private int userID;
		public int UserID
		{
			get{return userID;}
			set{userID=value;}
		}
		/// <summary>
		/// 评论用户
		 /// USER_NAME
		/// </summary>
		private string userName;
		public string UserName
		{
			get{return userName;}
			set{userName=value;}
		}
		/// <summary>
		/// 回复
		 /// REPLY_TEXT
		/// </summary>
		private string commentReply;
		public string CommentReply
		{
			get{return commentReply;}
			set{commentReply=value;}
		}
		/// <summary>
		/// 回复时间
		 /// REPLY_TIME
		/// </summary>
		private DateTime replyTime;
		/// <summary>
		/// ReplyTime is a non-nullable DateTime, so a comment without a reply holds
		/// default(DateTime) unless the loader sets another value.
		/// </summary>
		public DateTime ReplyTime
		{
			get{return replyTime;}
			set{replyTime=value;}
		}
		/// <summary>
		/// 回复用户
		 /// REPLY_USER
		/// </summary>
		private string replayUser;
		public string ReplayUser
		{
			get{return replayUser;}
			set{replayUser=value;}
		}
		/// <summary>
		/// 审核状态
		 /// VERIFY_STATUS
		/// </summary>
		private int verifyStatus;
		/// <summary>
		/// VerifyStatus is a plain int, and this class defines no codes or allowed values for it.
		/// </summary>
		public int VerifyStatus
		{
			get{return verifyStatus;}
			set{verifyStatus=value;}
		}
	}

}
