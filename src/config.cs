public class config
{

    public config()
	{}

    public string sendAndReceive(string sendMsg)
    {
        // Opens a new connection for every message, writes the UTF-8 bytes and reads the reply
        // until the peer closes the connection.
        System.Net.Sockets.TcpClient tcpClient = new System.Net.Sockets.TcpClient(ip, port);
        System.Net.Sockets.NetworkStream ns = tcpClient.GetStream();
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sendMsg.ToString());

        ns.Write(bytes, 0, bytes.Length);

        bytes = new byte[1024 * 50];

        string receiveMsg = string.Empty;
        // A reply may arrive in several packets: each read adds what has arrived, and the whole
        // is decoded at once, so no character is cut between two reads.
        System.IO.MemoryStream reply = new System.IO.MemoryStream();
        int count;
        while ((count = ns.Read(bytes, 0, bytes.Length)) > 0)
            reply.Write(bytes, 0, count);
        receiveMsg = System.Text.Encoding.UTF8.GetString(reply.ToArray());


        ns.Close();
        tcpClient.Close();
        return receiveMsg;
    }

    public static string merchantID = "YOUR_MERCHANT_ID";
    // The merchant peer's address comes from the settings MerchantHost and MerchantPort, with the
    // old fixed address as the default.
    public static string ip = System.Configuration.ConfigurationManager.AppSettings["MerchantHost"] ?? "203.0.113.4";
    public static int port = int.Parse(System.Configuration.ConfigurationManager.AppSettings["MerchantPort"] ?? "8080");
}
