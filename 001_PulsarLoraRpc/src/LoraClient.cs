/*
 * Talks to a LoRa network server's HTTP API with blocking calls and encrypts payloads for it.
 * CreateSession posts credentials, keeps the returned JWT and builds a Bearer header; each later
 * HTTP call first copies that header onto the shared HttpClient, so CreateSession has to succeed
 * before them. The calls feed each other: GetApplicationID yields the ID that Get_devEUIs pages
 * over, SearchPulsarEUI picks one EUI from that name map, and the queue, activation and frame
 * calls take that EUI. Each HTTP call records the response status in Status and turns failures
 * into -1 or null, and the crypto helpers XOR an AES keystream into a buffer in place.
 */
using Pulsar.LoraRpc.Input;
using Pulsar.LoraRpc.Output;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.WebSockets;
using System.Threading;

namespace Pulsar.LoraRpc
{
    public class LoraClient : ILoraClient
    {
        private const string MEDIA_TYPE = "application/json";
        public string Uri { get; private set; }
        /// <summary>
        /// Null until CreateSession succeeds; when null is assigned to
        /// DefaultRequestHeaders.Authorization, requests go out without an Authorization header.
        /// </summary>
        private AuthenticationHeaderValue authentication;
        /// <summary>
        /// Status of the last HTTP response; it starts as InternalServerError and is set back to it
        /// whenever a call throws, and Getframes never updates it.
        /// </summary>
        public HttpStatusCode Status;
        /// <summary>
        /// One HttpClient serves every call, so the Authorization header set on its
        /// DefaultRequestHeaders is shared by all of them.
        /// </summary>
        private readonly HttpClient httpClient;
        /// <summary>
        /// Raw token from the last login; Getframes sends it in the WebSocket subprotocol header
        /// because the HttpClient header does not reach a ClientWebSocket.
        /// </summary>
        private string jwt = "";

        #region  # #define PROTO_LWAN_AI_MAGIC                 0x01
        /// <summary>
        /// Written to byte 0 of the counter block by sx_slave_lora_send_crypto.
        /// </summary>
        private const byte PROTO_LWAN_AI_MAGIC = 0x01;
        #endregion

        #region  # #define PROTO_LWAN_FCNT_SIZE                2
        private const int PROTO_LWAN_FCNT_SIZE = 2;
        #endregion

        #region  # #define PROTO_LWAN_FCNT_VEC_SIZE            4 
        private const int PROTO_LWAN_FCNT_VEC_SIZE = 4;
        #endregion

        #region  # #define SX_SLAVE_LORA_OFFSET_VEC_MAGIC      0 
        /// <summary>
        /// Byte offsets inside the 16-byte counter block: 0 magic, 1 to 4 zero, 5 direction, 6 to 9
        /// device address, 10 and 11 counter, 14 zero, 15 block index; bytes 12 and 13 are never
        /// written and stay zero from the fresh buffer.
        /// </summary>
        private const int SX_SLAVE_LORA_OFFSET_VEC_MAGIC = 0;
        #endregion

        #region  # #define SX_SLAVE_LORA_OFFSET_VEC_ZERO1      1
        private const int SX_SLAVE_LORA_OFFSET_VEC_ZERO1 = 1;
        #endregion

        #region  # #define SX_SLAVE_LORA_OFFSET_VEC_ZERO2      14
        private const int SX_SLAVE_LORA_OFFSET_VEC_ZERO2 = 14;
        #endregion

        #region  # #define SX_SLAVE_LORA_OFFSET_VEC_DIR        5 
        private const int SX_SLAVE_LORA_OFFSET_VEC_DIR = 5;
        #endregion

        /// <summary>
        /// Cast to a byte and stored at offset 5 of the counter block.
        /// </summary>
        public enum proto_lwan_dir_t
        {
            PROTO_LWAN_DIR_UP = 0,
            PROTO_LWAN_DIR_DOWN = 1
        };

        #region  # #define PROTO_LWAN_AI_DIR_SIZE              1
        private const int PROTO_LWAN_AI_DIR_SIZE = 1;
        #endregion

        #region  # #define SX_SLAVE_LORA_OFFSET_VEC_DEVADDR    6
        private const int SX_SLAVE_LORA_OFFSET_VEC_DEVADDR = 6;
        #endregion

        #region  # #define PROTO_LWAN_DEVICE_ADDRESS_SIZE      4
        private const int PROTO_LWAN_DEVICE_ADDRESS_SIZE = 4;
        #endregion

        #region  # #define SX_SLAVE_LORA_OFFSET_VEC_FCNT       10
        private const int SX_SLAVE_LORA_OFFSET_VEC_FCNT = 10;
        #endregion

        #region  # #define PROTO_LWAN_AI_STATIC_SIZE           6
        private const int PROTO_LWAN_AI_STATIC_SIZE = 6;
        #endregion

        #region  # #define PROTO_LWAN_B0_STATIC_SIZE           6
        private const int PROTO_LWAN_B0_STATIC_SIZE = 6;
        #endregion

        #region  # #define PROTO_LWAN_AI_INDEX_SIZE            1
        private const int PROTO_LWAN_AI_INDEX_SIZE = 1;
        #endregion

        #region  # #define PROTO_LWAN_B0_DIR_SIZE              1
        private const int PROTO_LWAN_B0_DIR_SIZE = 1;
        #endregion

        #region  # #define PROTO_LWAN_B0_LEN_SIZE              1
        private const int PROTO_LWAN_B0_LEN_SIZE = 1;
        #endregion

        #region  # #define PROTO_LWAN_AI_SIZE                  16  /* Should be a multiple of 16 */
        private const int PROTO_LWAN_AI_SIZE = 16;  /* Should be a multiple of 16 */
        #endregion

        #region  # #define PROTO_LWAN_B0_SIZE                  16  /* Should be a multiple of 16 */
        private const int PROTO_LWAN_B0_SIZE = 16;                                             /* Should be a multiple of 16 */
        #endregion

        #region  # #define SX_SLAVE_LORA_OFFSET_VEC_INDEX      15 
        private const int SX_SLAVE_LORA_OFFSET_VEC_INDEX = 15;
        #endregion

        #region  # #define SX_SLAVE_LORA_BUFFER_HALF_OFFSET    16  /* the key stream block follows the vector */
        /// <summary>
        /// The second 16 bytes of the 32-byte work buffer receive each encrypted counter block,
        /// which is the keystream XORed into the data.
        /// </summary>
        private const int SX_SLAVE_LORA_BUFFER_HALF_OFFSET = 16;
        #endregion

        #region  # #define CRYPTO_AES128_BLOCK_SIZE            16
        private const int CRYPTO_AES128_BLOCK_SIZE = 16;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public LoraClient(string uri_)
        {
            Uri = uri_;
            Status = HttpStatusCode.InternalServerError;
            this.httpClient = new HttpClient();
        }

        /// <summary>
        /// Method for logging in
        /// </summary>
        public bool CreateSession(string user, string password)
        {
            LoginRpc login = new LoginRpc
            {
                User = user,
                Password = password,
            };

            string requestUri = "http://" + Uri + login.Prefix;
            // Serializing throws JsonSerializationException when user or password is null, and
            // because this line sits outside the try, that exception leaves CreateSession.
            string data = login.ToString();

            try
            {
                // .Result blocks until the POST completes; network errors arrive as an
                // AggregateException and the catch below handles them.
                HttpResponseMessage result = httpClient.PostAsync(requestUri, new StringContent(data, System.Text.Encoding.UTF8, MEDIA_TYPE)).Result;
                this.Status = result.StatusCode;

                if (result.IsSuccessStatusCode)
                {
                    // A body that can't be mapped gives null, and the method returns false while
                    // authentication keeps its previous value.
                    ResponseLogin o = ResponseLogin.DeserializeJSON(result.Content.ReadAsStringAsync().Result);
                    if (o == null)
                        return false;

                    jwt = o.jwt;
                    // Every later HTTP method copies this header onto the shared HttpClient before
                    // it sends.
                    this.authentication = new AuthenticationHeaderValue("Bearer", jwt);
                    return true;
                }


                return false;
            }
            catch (Exception)
            {
                Status = HttpStatusCode.InternalServerError;
                return false;
            }
        }

        /// <summary>
        /// Method for getting the lora server AppId.
        /// </summary>
        /// <param name="appName">application name created on the lora server</param>
        public int GetApplicationID(string appName)
        {
            // The search text is percent-escaped and the server is asked for at most ten matches;
            // only an item whose name equals appName exactly, compared ordinally and
            // case-sensitively, counts.
            string address = "http://" + Uri + "/api/applications?limit=10&search=" + System.Uri.EscapeDataString(appName);
            httpClient.DefaultRequestHeaders.Authorization = this.authentication;

            try
            {
                HttpResponseMessage msg = httpClient.GetAsync(address).Result;

                this.Status = msg.StatusCode;
                if (msg.IsSuccessStatusCode)
                {
                    string jresult = msg.Content.ReadAsStringAsync().Result;

                    if (ResponseLogin.DeserializeJSON(jresult) != null)
                    {
                        ResponseApplicationsSearch result = ResponseApplicationsSearch.DeserializeJSON(jresult);
                        // The first exact match wins; an id that isn't a decimal integer gives -1
                        // instead of an exception.
                        foreach (ApplicationsSearchItem item in result.result)
                        {
                            if (item.name == appName)
                            {
                                try { return int.Parse(item.id); }
                                catch { return -1; }
                            }
                        }
                        // -1 covers not found, a failed status, an unmappable body and an
                        // exception; Status shows which HTTP status came back.
                        return -1;
                    }
                    else
                        return -1;
                }

                else
                    return -1;
            }
            catch (Exception)
            {
                Status = HttpStatusCode.InternalServerError;
                return -1;
            }
        }

        /// <summary>
        /// Method that will retrieve all the lora devices of an application
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> Get_devEUIs(int app_id)
        {
            System.Collections.Generic.Dictionary<string, string> Name_EUI = new System.Collections.Generic.Dictionary<string, string>();
            int total_count = 0;
            // offset counts the devices received so far and is sent as the next page offset;
            // total_count is refreshed from each page.
            int offset = 0;
            httpClient.DefaultRequestHeaders.Authorization = this.authentication;

            // For totalCount 23 the loop requests offsets 0, 10 and 20, receives 10, 10 and 3
            // devices, and stops when offset reaches 23.
            do
            {
                int page_offset = offset;
                string address = String.Format("http://{0}/api/devices?limit=10&offset={1}&applicationID={2}", Uri, offset, app_id.ToString());
                try
                {
                    HttpResponseMessage msg = httpClient.GetAsync(address).Result;

                    this.Status = msg.StatusCode;
                    if (msg.IsSuccessStatusCode)
                    {
                        string jresult = msg.Content.ReadAsStringAsync().Result;
                        ResponseDevices tresult = ResponseDevices.DeserializeJSON(jresult);

                        if (tresult != null)
                        {
                            total_count = tresult.totalCount;

                            foreach (DeviceItem d in tresult.result)
                            {
                                offset++;
                                try
                                {
                                    // If two devices share a name, Add throws, the empty catch
                                    // swallows it and the device seen first stays; a null name is
                                    // dropped the same way.
                                    Name_EUI.Add(d.name, d.devEUI);
                                }
                                catch { }

                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // A transport error stops the paging, and the devices collected so far are
                    // still returned.
                    Status = HttpStatusCode.InternalServerError;
                    break;
                }
                // A page that failed or brought no device ends the list.
                if (offset == page_offset)
                    break;
            }
            while (offset < total_count);

            // The result is an empty map, not null, when nothing could be read.
            return Name_EUI;
            
        }

        /// <summary>
        /// Method to filter the Pulsar lora serial number
        /// Example: I015190043443-02156
        /// </summary>
        public string SearchPulsarEUI(Dictionary<string, string> Name_EUI, string number)
        {
            // Leading zeros are stripped first, so "0043443" becomes "43443"; a number made only
            // of zeros becomes empty and matches nothing, and a null number throws
            // NullReferenceException.
            while (number.Length > 0)
            {
                if (number[0] != '0')
                    break;
                number = number.Remove(0, 1);
            }

            // Returns the EUI of the first name, in the dictionary's enumeration order, that
            // contains the stripped number anywhere; this IndexOf overload compares
            // culture-sensitively.
            foreach (string name in Name_EUI.Keys)
            {
                
                if (number.Length > 0 && name.IndexOf(number) >= 0)
                    return Name_EUI[name];
            }

            return "";
        }

        /// <summary>
        /// Queues a confirmed downlink on port 22 for the device; response must already be base64
        /// text, which the public overload produces.
        /// </summary>
        protected int SetQueue(string eui, string response)
        {

            string address = String.Format("http://{0}/api/devices/{1}/queue", Uri, eui);
            // fCnt is sent as 0, and the fCnt found in the server's reply is what the method
            // returns.
            string data = new QueueItem { deviceQueueItem = { confirmed = true, data = response, devEUI = eui, fCnt = 0, fPort = 22, jsonObject = "" } }.ToString();
            httpClient.DefaultRequestHeaders.Authorization = this.authentication;

            try
            {
                HttpResponseMessage msg = httpClient.PostAsync(address, new StringContent(data, System.Text.Encoding.UTF8, MEDIA_TYPE)).Result;
                this.Status = msg.StatusCode;
                if (msg.IsSuccessStatusCode)
                {
                    ResponsePostQueue item = ResponsePostQueue.DeserializeJSON(msg.Content.ReadAsStringAsync().Result);
                    if (item != null)
                        return item.fCnt;
                    else
                        return -1;
                }
                return -1;
            }
            catch (Exception)
            {
                Status = HttpStatusCode.InternalServerError;
                return -1;
            }
        }

        /// <summary>
        /// Base64-encodes the raw bytes and returns the fCnt from the reply, or -1 on any failure.
        /// </summary>
        public int SetQueue(string eui, byte[] response)
        {
            return this.SetQueue(eui, Convert.ToBase64String(response));
        }

        public deviceQueueIt[] GetQueue(string eui)
        {
            httpClient.DefaultRequestHeaders.Authorization = this.authentication;

            string address = String.Format("http://{0}/api/devices/{1}/queue", Uri, eui);
            try
            {
                HttpResponseMessage msg = httpClient.GetAsync(address).Result;
                this.Status = msg.StatusCode;
                if (msg.IsSuccessStatusCode)
                {
                    // ResponseQueue.DeserializeJSON catches nothing, so a body that fails to parse
                    // lands in the catch below, which also sets Status to InternalServerError.
                    ResponseQueue r = ResponseQueue.DeserializeJSON(msg.Content.ReadAsStringAsync().Result);
                    if (r != null)
                        return r.deviceQueueItems;
                }
                return null;
            }
            catch
            {
                Status = HttpStatusCode.InternalServerError;
                return null;
            }
        }

        /// <summary>
        /// Returns the activation record for the EUI, or null on a failed status, an unmappable
        /// body or an exception.
        /// </summary>
        public ResponseDeviceActivation.DeviceActivation DeviceActivation(string eui)
        {
            httpClient.DefaultRequestHeaders.Authorization = this.authentication;

            string address = string.Format("http://{0}/api/devices/{1}/activation", Uri, eui);
            try
            {
                HttpResponseMessage msg = httpClient.GetAsync(address).Result;
                this.Status = msg.StatusCode;
                if (msg.IsSuccessStatusCode)
                {
                    ResponseDeviceActivation r = ResponseDeviceActivation.DeserializeJSON(msg.Content.ReadAsStringAsync().Result);
                    if (r != null)
                        return r.deviceActivation;
                }
                return null;
            }
            catch
            {
                Status = HttpStatusCode.InternalServerError;
                return null;
            }

        }

        public ResponseFrame Getframes(string eui)
        {
            httpClient.DefaultRequestHeaders.Authorization = this.authentication;

            ClientWebSocket cws = new ClientWebSocket();
            // A default token never signals cancellation, so ConnectAsync waits until it connects
            // or fails.
            CancellationToken ct = new CancellationToken();
            cws.Options.SetRequestHeader("Sec-WebSocket-Protocol", "Bearer, " + this.jwt);

            string address = String.Format("ws://{0}/api/devices/{1}/frames", Uri, eui);
            try
            {
                cws.ConnectAsync(new System.Uri(address), ct).Wait();
                if (cws.State == WebSocketState.Open)
                {
                    ArraySegment<byte> buffer = new ArraySegment<byte>(new byte[1024]);
                    System.IO.MemoryStream message = new System.IO.MemoryStream();
                    WebSocketReceiveResult received;
                    // A message longer than 1024 bytes arrives over several receives; each chunk
                    // is appended until EndOfMessage, so only the first complete message is
                    // parsed.
                    do
                    {
                        received = cws.ReceiveAsync(buffer, CancellationToken.None).Result;
                        message.Write(buffer.Array, 0, received.Count);
                    }
                    while (!received.EndOfMessage);

                    return ResponseFrame.DeserializeJSON(System.Text.Encoding.UTF8.GetString(message.ToArray()));
                }
                return null;
            }
            catch
            {
                // Any connect, receive or parse failure returns null without touching Status; the
                // socket is disposed in finally either way.
                return null;
            }
            finally
            {
                cws.Dispose();
            }
        }

        /// <summary>
        /// Writes indexes 0 to 11 and 14 of dest and leaves 12, 13 and 15 as they were; the caller
        /// sets the block index at 15.
        /// </summary>
        protected void sx_slave_lora_vector_init(byte[] dest, byte magic, proto_lwan_dir_t dir, uint devaddr, ushort counter)
        {
            dest[SX_SLAVE_LORA_OFFSET_VEC_MAGIC] = magic;
            dest[SX_SLAVE_LORA_OFFSET_VEC_ZERO1] = dest[SX_SLAVE_LORA_OFFSET_VEC_ZERO1 + 1] = dest[SX_SLAVE_LORA_OFFSET_VEC_ZERO1 + 2] = dest[SX_SLAVE_LORA_OFFSET_VEC_ZERO1 + 3] = dest[SX_SLAVE_LORA_OFFSET_VEC_ZERO2] = 0;
            dest[SX_SLAVE_LORA_OFFSET_VEC_DIR] = (byte)dir;
            // The device address is stored little-endian: 0x26011BDA becomes DA 1B 01 26 at
            // offsets 6 to 9.
            for (int k = 0; k < PROTO_LWAN_DEVICE_ADDRESS_SIZE; k++)
                dest[SX_SLAVE_LORA_OFFSET_VEC_DEVADDR + k] = (byte)(devaddr >> (8 * k));
            // Only the 16-bit counter is stored, low byte first: 0x0102 becomes 02 01 at offsets
            // 10 and 11.
            dest[SX_SLAVE_LORA_OFFSET_VEC_FCNT] = (byte)counter;
            dest[SX_SLAVE_LORA_OFFSET_VEC_FCNT + 1] = (byte)(counter >> 8);
        }

        /// <summary>
        /// Encrypts or decrypts data in place, because XOR with the same keystream undoes itself.
        /// </summary>
        public void sx_slave_lora_send_crypto(string key, proto_lwan_dir_t dir, uint devaddr, ushort counter, byte[] data)
        {

            byte[] buf = new byte[PROTO_LWAN_AI_SIZE + CRYPTO_AES128_BLOCK_SIZE];
            var aes = System.Security.Cryptography.Aes.Create();
            // ECB without padding on a single 16-byte block acts as the plain AES block function,
            // from which a counter-mode keystream is built.
            aes.Mode = System.Security.Cryptography.CipherMode.ECB;
            aes.Padding = System.Security.Cryptography.PaddingMode.None;
            // key is hex with two characters per byte, so 32 characters give the 16-byte AES-128
            // key; a trailing odd character is ignored, a non-hex pair throws FormatException, and
            // a length that isn't a valid AES key size makes this assignment throw.
            aes.Key = Enumerable.Range(0, key.Length / 2).Select(k => Convert.ToByte(key.Substring(k * 2, 2), 16)).ToArray();

            this.sx_slave_lora_vector_init(buf, PROTO_LWAN_AI_MAGIC, dir, devaddr, counter);

            // len is the block count rounded up: 20 bytes give 1, plus 1 for the remainder, so 2
            // blocks; empty data gives 0 and leaves data unchanged.
            byte len = (byte)(data.Length / CRYPTO_AES128_BLOCK_SIZE);
            if ((data.Length % CRYPTO_AES128_BLOCK_SIZE) != 0)
                len++;


            byte i;
            byte j;
            int dst_offset = 0;

            for (i = 1; i <= len; i++)
            {
                // Block indexes start at 1.
                buf[SX_SLAVE_LORA_OFFSET_VEC_INDEX] = i;
                // Encrypts the counter block in the first half of buf into the second half, which
                // gives this block's keystream.
                aes.CreateEncryptor().TransformBlock(buf, 0, PROTO_LWAN_AI_SIZE, buf, SX_SLAVE_LORA_BUFFER_HALF_OFFSET);

                // The data.Length bound stops the last block early: with 20 bytes, block 2 XORs
                // only bytes 16 to 19.
                for (j = 0; j < CRYPTO_AES128_BLOCK_SIZE && dst_offset + j < data.Length; j++)
                {
                    data[dst_offset + j] ^= buf[j + SX_SLAVE_LORA_BUFFER_HALF_OFFSET];
                }

                dst_offset += CRYPTO_AES128_BLOCK_SIZE;
            }
        }
    }
}
