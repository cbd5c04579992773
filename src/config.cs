public class config
{

    public config()
	{}

    public string sendAndReceive(string sendMsg)
    {
        // Opens a new connection for every message, writes the UTF-8 bytes and makes a single
        // read.
        System.Net.Sockets.TcpClient tcpClient = new System.Net.Sockets.TcpClient(ip, port);
        System.Net.Sockets.NetworkStream ns = tcpClient.GetStream();
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sendMsg.ToString());

        ns.Write(bytes, 0, bytes.Length);

        bytes = new byte[1024 * 50];

        string receiveMsg = string.Empty;
        // One Read returns whatever has arrived, up to 50 KB. A reply split across several packets
        // comes back only partly.
        int count = ns.Read(bytes, 0, bytes.Length);
        receiveMsg = System.Text.Encoding.UTF8.GetString(bytes, 0, count);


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
