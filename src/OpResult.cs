/*
 * Carries an operation's success flag, a message and a list of extra outputs, and renders them as
 * one JSON object string. The properties wrap private fields that start as false and empty text;
 * the constructors only preset them.
 */
using System;
using System.Collections;  

using System.Text;
 



public class OpResult
{
    public OpResult()
    { }

    public OpResult(bool isSuccess)
    {
        IsSuccess = isSuccess;
    }

    public OpResult(bool isSuccess, string message)
    {
        IsSuccess = isSuccess;
        Message = message;
    }

    //op success?
    private bool isSuccess_l = false;
    //op message
    private string message_l = "";

    //Output
    public ArrayList OutList = new ArrayList();

    public bool IsSuccess { get => isSuccess_l; set => isSuccess_l = value; }

    public string Message { get => message_l; set => message_l = value; }

    public override string ToString()
    {
        StringBuilder str = new StringBuilder();
        str.Append("{");
        str.Append("\"isSuccess\":" + Newtonsoft.Json.JsonConvert.SerializeObject(IsSuccess) + ",\"message\":" + Newtonsoft.Json.JsonConvert.SerializeObject(Message));
        // The out key is written only when the list has at least one item.
        if (OutList != null && OutList.Count > 0)
        {
            str.Append(",\"out\":[");
            for (int i = 0; i < OutList.Count; i++)
            {
                str.Append(Newtonsoft.Json.JsonConvert.SerializeObject(OutList[i]) + ',');
            }
            // Removes the comma after the last element, so OutList [1,"a"] ends as "out":[1,"a"].
            str.Replace(",", "", str.Length - 1, 1);
            str.Append("]");
        }
        str.Append("}");
        return str.ToString();
    }
}
