/*
 * Sends one form-encoded POST to a URL and returns the whole response body as a UTF-8 string.
 * RequestToServer sets process-wide TLS and certificate-check settings, builds the body as "data="
 * plus the caller's text, writes it, then reads the reply. OnRemoteCertificateValidationCallback
 * is the certificate check it installs.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace ObvoNix.Server
{
    public class Request
    {
        private static bool OnRemoteCertificateValidationCallback(
            Object sender, X509Certificate certificate, X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // The certificate is accepted only when the platform reported no policy errors at all,
            // so any name mismatch or chain problem rejects it.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        public static string RequestToServer(string url, string postData, string inUserAgent = "", string inProxyUserName = "", string inProxyPassword = "")
        {
            // ServicePointManager settings are static, so these two assignments apply to every
            // later request in the process, not only this one.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = OnRemoteCertificateValidationCallback;
            // postData is appended without escaping, and ContentLength below is the UTF-8 byte
            // count of this whole string: "data=" plus 3 ASCII characters gives 8.
            byte[] postDataBytes = Encoding.UTF8.GetBytes("data=" + postData);
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);

            if (!string.IsNullOrEmpty(inUserAgent))
            { // ユーザUAが指定された場合はそれに置き換え
                req.UserAgent = inUserAgent;
            }
            req.Credentials = CredentialCache.DefaultCredentials;
            //POST用の設定
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.ContentLength = postDataBytes.Length;

            // プロキシ設定（認証付き）
            if (!string.IsNullOrEmpty(inProxyUserName))
            { // ユーザプロキシを指定
                // With a proxy user name, the system proxy is used with those credentials;
                // otherwise the request keeps its default proxy.
                req.Proxy = WebRequest.GetSystemWebProxy();
                req.Proxy.Credentials = new NetworkCredential(inProxyUserName, inProxyPassword);
            }

            //POST送信するデータの書き込み
            using (var reqStream = req.GetRequestStream())
            {
                reqStream.Write(postDataBytes, 0, postDataBytes.Length);
                reqStream.Flush();
            }

            //サーバーからのレスポンスを受信
            string resData = string.Empty;

            try
            {

                // GetResponse throws WebException on HTTP error statuses as well as on network
                // failures, and the catch below lets it reach the caller unchanged.
                using (HttpWebResponse response = req.GetResponse() as HttpWebResponse)
                {

                    using (var resStream = response.GetResponseStream())
                    {

                        using (StreamReader reader = new StreamReader(resStream, new UTF8Encoding()))
                        {

                            resData = reader.ReadToEnd();

                        }

                    }

                }
                return resData;

            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
