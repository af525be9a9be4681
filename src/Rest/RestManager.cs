/*
 * Wraps the server's REST endpoints for orders, transfer orders, cycle counts, inventory, serials
 * and sign-in. Each call becomes an HTTP request, and the JSON reply is read back with Json.NET.
 * Every public method builds an endpoint path and an optional JSON body, then calls RequestAsync,
 * which turns socket, web and cancellation failures into OfflineException. RequestAsync passes the
 * call to ActualRequestAsync, which picks a path prefix and auth headers for the old, new or
 * public API. The static constructor settles ServiceUrl from stored device settings before first
 * use, and a shared cache holds order list replies for a minute. Several methods also merge
 * results into local data-access stores or fall back to OfflineManager counts.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Collections.Generic;
using Pelviria.Data;
using System.Linq;
using System.Text;
using ModernHttpClient;
using Xamarin.Essentials;
using NetworkAccess = Xamarin.Essentials.NetworkAccess;

namespace Pelviria.Rest
{
    public static class RestManager
    {
        /// <summary>
        /// Base address for every request. ActualRequestAsync appends "/" to it and resolves the
        /// relative path against it. It is set once by the static constructor, and nothing in this
        /// class rereads settings afterwards.
        /// </summary>
        public static string ServiceUrl;

        /// <summary>
        /// Shared reply cache, keyed by the full endpoint string including its query. Only the two
        /// order list methods use it, and FlushCache empties it.
        /// </summary>
        private static RestCache Cache;

        /// <summary>
        /// Verb chosen by callers. ActualRequestAsync handles only Put, Delete and Post specially;
        /// Get, Head, Options and Trace all fall through to the GET branch.
        /// </summary>
        public enum HttpMethodType
        {
            Get,
            Put,
            Delete,
            Head,
            Options,
            Post,
            Trace
        }

        /// <summary>
        /// Per-request timeout applied to each new HttpClient. When it elapses, the client raises a
        /// cancellation, which RequestAsync reports as OfflineException.
        /// </summary>
        private static int TimeOutSeconds = 32;
        /// <summary>
        /// One-shot switch for the public-API branch of ActualRequestAsync. GetZenDatabases sets it
        /// before its request, and the public branch clears it after reading it. Only the next
        /// public request therefore uses the session header and the services/rest prefix.
        /// </summary>
        private static bool oldApiPublic = false;
        /// <summary>
        /// Runs once before the first member of the class is used. It picks ServiceUrl in three
        /// cases. A stored URL equal to the plain http default is upgraded to the https default and
        /// saved. Any other non-empty stored URL is used unchanged. A settings row with an empty or
        /// null URL gets the https default saved into it. With no settings row at all, the https
        /// default is used but nothing is saved.
        /// </summary>
        static RestManager()
        {
            DeviceSettings settings = DeviceSettingsDataAccess.GetDeviceSettings();
            string stdServiceUrl = "http://app.pelviria.example";
            string secureServiceUrl = "https://app.pelviria.example";
            // In QuaralixMode both defaults switch host. This must happen before the comparison
            // below, otherwise a stored Quaralix http URL would not be upgraded.
            if (App.QuaralixMode == true)
            {
                stdServiceUrl = "http://app.quaralix.example";
                secureServiceUrl = "https://app.quaralix.example";
            }
            if (settings != null && settings.webserviceurl != null && settings.webserviceurl != "")
            {
                if (settings.webserviceurl.Equals(stdServiceUrl))
                {
                    settings.webserviceurl = secureServiceUrl;
                    DeviceSettingsDataAccess.UpdateSettings(settings);
                }
                ServiceUrl = settings.webserviceurl;
            }
            else if (settings != null)
            {
                settings.webserviceurl = secureServiceUrl;
                ServiceUrl = settings.webserviceurl;
                DeviceSettingsDataAccess.UpdateSettings(settings);
            }
            else
            {
                ServiceUrl = secureServiceUrl;
            }
            // Created after ServiceUrl is set. No method reads the cache before the constructor
            // has finished.
            Cache = new RestCache();
        }

        /// <summary>
        /// Drops every cached reply, so the next order list call goes to the server.
        /// </summary>
        public static void FlushCache()
        {
            Cache.Flush();
        }

        /// <summary>
        /// Front door for every endpoint method. Socket errors, web errors and cancellations,
        /// including an HttpClient timeout, all surface to callers as OfflineException. An
        /// HttpRequestException raised by EnsureSuccessStatusCode is not caught here and reaches
        /// the caller unchanged, as do JSON and other errors.
        /// </summary>
        private static async Task<string> RequestAsync(string endPoint, HttpMethodType methodtype, bool expectedStatusCode = false, bool useNewApi = false, string content = "", bool usePublicApi = false)
        {
            try
            {
                return await ActualRequestAsync(endPoint, methodtype, content, expectedStatusCode, useNewApi, usePublicApi).ConfigureAwait(false);
            }
            catch (System.Net.Sockets.SocketException)
            {
                throw new OfflineException();
            }
            catch (System.Net.WebException)
            {
                throw new OfflineException();

            }
            catch (OperationCanceledException)
            {
                throw new OfflineException();

            }
            catch (OfflineException)
            {
                throw new OfflineException();
            }
        }


        /// <summary>
        /// Sends one request and returns the raw response body. It fails fast with OfflineException
        /// when the device reports no network access. The path prefix and headers depend on the
        /// flags. With useNewApi, it uses the "rest" prefix with Basic and marker headers, and
        /// useNewApi wins over usePublicApi. With neither flag, it uses "services/rest" with a
        /// SecureKey header. With only usePublicApi, it uses the public branch driven by
        /// oldApiPublic.
        /// </summary>
        private async static Task<string> ActualRequestAsync(string endPoint, HttpMethodType methodtype, string content, bool expectedStatusCode = false, bool useNewApi = false, bool usePublicApi = false)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new OfflineException();
            }
            // A fresh client per call, disposed when the call ends, so headers set here never leak
            // into another request.
            using (var client = new HttpClient(new NativeMessageHandler()))
            {
                // The trailing slash keeps the last segment of ServiceUrl when the relative path
                // is resolved. The prefix plus an endpoint such as "/customerorders" gives the
                // path services/rest/customerorders under that base.
                client.BaseAddress = new Uri(ServiceUrl + "/");
                string head = "services/rest";

                if (useNewApi == true)
                {
                    head = "rest";
                    // The Basic credential is base64 of "securekey:mobiletoken" in UTF-8. For
                    // example, "ab" and "cd" encode "ab:cd" as "YWI6Y2Q=". When GainAccessToRest
                    // is set, it is sent in place of this value, and LoggedInUser is not read.
                    var token = App.GainAccessToRest != null
                        ? App.GainAccessToRest
                        : Convert.ToBase64String(Encoding.UTF8.GetBytes(((App.LoggedInUser.securekey) + ":" + (App.LoggedInUser.mobiletoken))));
                    client.DefaultRequestHeaders.Add("Authorization", "Basic " + token);
                    client.DefaultRequestHeaders.Add("X-ZenMobileAuth", "1");
                }
                else if (useNewApi == false && usePublicApi == false)
                {
                    // GainAccessToRest, when set, replaces the logged-in user's key. This lets the
                    // old API be called before LoggedInUser is filled in.
                    client.DefaultRequestHeaders.Add("SecureKey", App.GainAccessToRest != null ? App.GainAccessToRest : App.LoggedInUser.securekey);
                }
                else
                {
                    // Public endpoints are passed without a prefix, such as
                    // "api/auth/sso/status?...". The "services/rest" prefix applies only when
                    // GetZenDatabases has armed oldApiPublic, and its path starts with "/".
                    head = oldApiPublic == true ? "services/rest" : "";
                    if (oldApiPublic)
                    {
                        client.DefaultRequestHeaders.Add("Auth0Session", App.restfulSession.id);
                    }
                    else
                    {
                        // Without the one-shot flag, the public branch sends an empty SecureKey
                        // header instead of the session id.
                        client.DefaultRequestHeaders.Add("SecureKey", "");
                    }
                    // Cleared here, so the flag affects exactly one public request after being
                    // set.
                    oldApiPublic = false;
                }
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.Timeout = TimeSpan.FromSeconds(TimeOutSeconds);
                // >> Response >>

                HttpResponseMessage r;
                // Each branch checks the status only when expectedStatusCode is false. When it is
                // true, an error status does not throw, and the body, often an error document, is
                // returned for the caller to inspect.
                switch (methodtype)
                {
                    case HttpMethodType.Put:
                        // The caller's string is sent as a UTF-8 JSON body. With the default empty
                        // content, PUT claims send an empty JSON-typed body.
                        var cPut = new StringContent(content, Encoding.UTF8, "application/json");
                        r = await client.PutAsync(head + endPoint, cPut).ConfigureAwait(false);
                        if (!expectedStatusCode)
                            r.EnsureSuccessStatusCode();
                        break;
                    case HttpMethodType.Delete:
                        r = await client.DeleteAsync(head + endPoint).ConfigureAwait(false);
                        if (!expectedStatusCode)
                            r.EnsureSuccessStatusCode();
                        break;
                    case HttpMethodType.Post:
                        var cPost = new StringContent(content, Encoding.UTF8, "application/json");
                        r = await client.PostAsync(head + endPoint, cPost).ConfigureAwait(false);
                        if (!expectedStatusCode)
                            r.EnsureSuccessStatusCode();
                        break;
                    // Head, Options, Trace and Get all land here, so any of them is sent as a GET.
                    default: //GET
                        r = await client.GetAsync(head + endPoint).ConfigureAwait(false);
                        if (!expectedStatusCode)
                            r.EnsureSuccessStatusCode();
                        break;
                }
                // The body is returned as text. Deserializing it into a type is left to each
                // caller.
                return await r.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Posts a serialized stock adjustment to the new API and returns the raw reply without
        /// parsing it.
        /// </summary>
        public static async Task<string> UpdateStockLevelsAsync(StockAdjustment sai)
        {
            string content = JsonConvert.SerializeObject(sai);
            return await RequestAsync("/cycle-counts/adjustments/", HttpMethodType.Post, false, true, content).ConfigureAwait(false);
        }

        /// <summary>
        /// The endpoint doubles as the cache key, so each distinct flag combination is cached
        /// separately. For example, ("open", true) builds
        /// "/customerorders?status=open&amp;includeAllocation=True&amp;includeItems=False&amp;includeAllWarehouses=False",
        /// because bool.ToString gives "True" or "False". The status value is inserted without
        /// escaping.
        /// </summary>
        public static async Task<List<CustomerOrder>> GetCustomerOrdersAsync(string status, bool includeAllocation = false, bool includeItems = false, bool includeAllWarehouses = false)
        {
            var endPoint = "/customerorders?status=" + status + "&includeAllocation=" + includeAllocation.ToString() + "&includeItems=" + includeItems.ToString() + "&includeAllWarehouses=" + includeAllWarehouses.ToString();
            var cacheString = Cache.Get(endPoint);

            // A null result from the cache is taken as a miss. The reply is then fetched and
            // stored with an expiry one minute ahead in UTC. Failed requests throw before Add, so
            // errors are never cached.
            if (cacheString == null)
            {
                cacheString = await RequestAsync(endPoint, HttpMethodType.Get).ConfigureAwait(false);
                //cache for 1 minute
                Cache.Add(endPoint, cacheString, DateTime.UtcNow.AddMinutes(1));
            }

            return JsonConvert.DeserializeObject<List<CustomerOrder>>(cacheString);
        }

        /// <summary>
        /// The server count is uncached, so it can differ from a list held in the cache for up to a
        /// minute.
        /// </summary>
        public static async Task<int> GetCustomerOrdersCountAsync(string status, bool partiallyAllocated = false)
        {
            string e = await RequestAsync("/customerorders/count?status=" + status + "&partiallyAllocated=" + partiallyAllocated.ToString(), HttpMethodType.Get).ConfigureAwait(false);
            RestCount cust = JsonConvert.DeserializeObject<RestCount>(e);
            return cust.Count;
        }

        public static async Task<CustomerOrder> GetCustomerOrderByIdAsync(int id)
        {
            string e = await RequestAsync("/customerorders/" + id, HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<CustomerOrder>(e);
        }

        /// <summary>
        /// GET on the claim path asks who currently holds the order. PUT on the same path claims
        /// it, and DELETE releases it, each returning the user summary from the reply.
        /// </summary>
        public static async Task<UserMini> GetPickClaimCustomerOrderByIdAsync(int id)
        {
            string e = await RequestAsync("/customerorders/" + id +"/claim", HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<UserMini>(e);
        }

        public static async Task<UserMini> ClaimCustomerOrderByIdAsync(int id)
        {
            string e = await RequestAsync("/customerorders/" + id + "/claim", HttpMethodType.Put).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<UserMini>(e);
        }

        public static async Task<UserMini> UnClaimCustomerOrderByIdAysnc(int id)
        {
            string e = await RequestAsync("/customerorders/" + id + "/claim", HttpMethodType.Delete).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<UserMini>(e);
        }

        public static async Task<OrderCount> GetCustomerOrderCountsByIdAsync(int id)
        {
            string e = await RequestAsync("/customerorders/" + id + "/counts", HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<OrderCount>(e);
        }

        public static async Task<List<CustomerOrderItem>> GetCustomerOrderItemsByIdAsync(int id)
        {
            string e = await RequestAsync("/customerorders/" + id + "/items", HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<CustomerOrderItem>>(e);
        }

        /// <summary>
        /// Fetches pick allocations, then enriches them locally. Lines are sorted by location name
        /// so that lines sharing a bin sit next to each other. OrderBy is stable, so lines in the
        /// same bin keep their server order. A line with no Location would fail in this sort.
        /// </summary>
        public static async Task<List<CustomerOrderItemAllocation>> GetCustomerOrderAllocationByIdAsync(int id)
        {
            string a = await RequestAsync("/customerorders/" + id + "/items/pick", HttpMethodType.Get).ConfigureAwait(false);
            var toitems = JsonConvert.DeserializeObject<List<CustomerOrderItemAllocation>>(a);
            //order alphabetically on location, so it pickings with bins where there are more than one item
            toitems = toitems.OrderBy(orderedItem => orderedItem.Location.Name).ToList();
            // Local item masters are read once and searched per line. A line with no matching
            // master keeps its user fields as deserialized.
            var masters = ItemMasterDataAccess.GetItemMasters();
            foreach (CustomerOrderItemAllocation item in toitems)
            {
                var foundItem = masters.Find(iMaster => iMaster.imasterid == item.ItemMaster.IMasterId);
                if (foundItem != null)
                {
                    item.Userfield1 = foundItem.userfield1;
                    item.Userfield2 = foundItem.userfield2;
                    item.Userfield3 = foundItem.userfield3;
                    item.Userfield4 = foundItem.userfield4;
                    item.Userfield5 = foundItem.userfield5;
                }
                // The full line quantity is rebuilt from both parts. For example, 2 picked plus 3
                // allocated gives 5.
                item.LineItemQuantity = item.PickedQuantity + item.AllocatedQuantity;
            }
            return toitems;
        }

        /// <summary>
        /// Sends the picked lines as the PUT body and returns the server's updated allocations.
        /// These are not re-sorted or enriched the way GetCustomerOrderAllocationByIdAsync results
        /// are.
        /// </summary>
        public static async Task<List<CustomerOrderItemAllocation>> PickCustomerOrderByIdAsync(int id, List<CustomerOrderItemPick> items)
        {
            var content = JsonConvert.SerializeObject(items);
            string result = await RequestAsync("/customerorders/" + id + "/items/pick", HttpMethodType.Put, false, false, content).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<CustomerOrderItemAllocation>>(result);
        }

        /// <summary>
        /// Same caching scheme as the customer order list, under a separate key because the path
        /// differs. One Flush clears both.
        /// </summary>
        public static async Task<List<TransferOrder>> GetTransferOrdersAsync(string status, bool includeAllocation = false, bool includeItems = false, bool includeAllWarehouses = false)
        {
            var endPoint = "/transferorders?status=" + status + "&includeAllocation=" + includeAllocation.ToString() + "&includeItems=" + includeItems.ToString() + "&includeAllWarehouses=" + includeAllWarehouses.ToString();
            var cacheString = Cache.Get(endPoint);

            if (cacheString == null)
            {
                cacheString = await RequestAsync(endPoint, HttpMethodType.Get).ConfigureAwait(false);
                //cache for 1 minute
                Cache.Add(endPoint, cacheString, DateTime.UtcNow.AddMinutes(1));
            }

            return JsonConvert.DeserializeObject<List<TransferOrder>>(cacheString);
        }

        public static async Task<int> GetTransferOrdersCountAysnc(string status, bool partiallyAllocated = false)
        {
            string e = await RequestAsync("/transferorders/count?status=" + status + "&partiallyAllocated=" + partiallyAllocated.ToString(), HttpMethodType.Get).ConfigureAwait(false);
            RestCount trso = JsonConvert.DeserializeObject<RestCount>(e);
            return trso.Count;
        }

        public static async Task<TransferOrder> GetTransferOrderByIdAsync(int id)
        {
            string e = await RequestAsync("/transferorders/" + id, HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<TransferOrder>(e);
        }

        public static async Task<UserMini> GetPickClaimTransferOrderByIdAsync(int id)
        {
            string e = await RequestAsync("/transferorders/" + id + "/claim", HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<UserMini>(e);
        }

        public static async Task<UserMini> ClaimTransferOrderByIdAsync(int id)
        {
            string e = await RequestAsync("/transferorders/" + id + "/claim", HttpMethodType.Put).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<UserMini>(e);
        }

        public static async Task<UserMini> UnClaimTransferorderByIdAsync(int id)
        {
            string e = await RequestAsync("/transferorders/" + id + "/claim", HttpMethodType.Delete).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<UserMini>(e);
        }

        public static async Task<OrderCount> GetTransferOrderCountsByIdAsync(int id)
        {
            string e = await RequestAsync("/transferorders/" + id + "/counts", HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<OrderCount>(e);
        }

        public static async Task<List<TransferOrderItem>> GetTransferOrderItemsByIdAsync(int id)
        {
            string e = await RequestAsync("/transferorders/" + id + "/items", HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<TransferOrderItem>>(e);
        }

        /// <summary>
        /// Mirrors the customer order version: sorted by location name, five user fields copied
        /// from the local item master, and LineItemQuantity set to picked plus allocated.
        /// </summary>
        public static async Task<List<TransferOrderItemAllocation>> GetTransferOrderAllocationByIdAsync(int id)
        {
            string a = await RequestAsync("/transferorders/" + id + "/items/pick", HttpMethodType.Get).ConfigureAwait(false);
            var toitems = JsonConvert.DeserializeObject<List<TransferOrderItemAllocation>>(a);
            //order alphabetically on location, so it pickings with bins where there are more than one item
            toitems = toitems.OrderBy(orderedItem => orderedItem.Location.Name).ToList();
            var masters = ItemMasterDataAccess.GetItemMasters();
            foreach (TransferOrderItemAllocation item in toitems)
            {
                var foundItem = masters.Find(iMaster => iMaster.imasterid == item.ItemMaster.IMasterId);
                if (foundItem != null)
                {
                    item.Userfield1 = foundItem.userfield1;
                    item.Userfield2 = foundItem.userfield2;
                    item.Userfield3 = foundItem.userfield3;
                    item.Userfield4 = foundItem.userfield4;
                    item.Userfield5 = foundItem.userfield5;
                }
                item.LineItemQuantity = item.PickedQuantity + item.AllocatedQuantity;
            }
            return toitems;
        }

        public static async Task<List<TransferOrderItemAllocation>> PickTransferOrderByIdAsync(int id, List<TransferOrderItemPick> items)
        {
            var content = JsonConvert.SerializeObject(items);
            string result = await RequestAsync("/transferorders/" + id + "/items/pick", HttpMethodType.Put, false, false, content).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<TransferOrderItemAllocation>>(result);
        }

        //NEW API
        public static async Task<List<TransferOrderReceive>> GetReceivableTransferOrders(int forWhid = 0)
        {
            // Filled on success and replaced by the deserialized reply.
            TransferOrderReceiveList tol = new TransferOrderReceiveList();
            string result = await RequestAsync("/transfer-orders/?open=true", HttpMethodType.Get, false, true).ConfigureAwait(false);
            tol = JsonConvert.DeserializeObject<TransferOrderReceiveList>(result);

            // A zero or negative forWhid returns every open order. A positive value keeps only
            // those whose destination warehouse matches it.
            if (forWhid > 0)
            {
                tol.TransferOrderReceives.RemoveAll(o => o.DestinationWarehouse.WarehouseId != forWhid);
            }

            return tol.TransferOrderReceives;
        }

        //NEW API
        public static async Task<TransferOrder> ReceiveTransferOrder(List<TransferOrderItemReceiveExtra> toItems, int transferOrderId, int locationId, bool stageLocationId = false)
        {
            string content = null;
            // The array is sized from the list, and the list is copied to an array so that index i
            // maps one-to-one in the loop.
            var tori = new TransferOrderReceiveItem[toItems.Count];

            TransferOrderItemReceiveExtra[] arItem = toItems.ToArray();
            for (int i = 0; i < toItems.Count; i++)
            {
                tori[i] = new TransferOrderReceiveItem(arItem[i]);
            }
            if (stageLocationId)
            {
                content = JsonConvert.SerializeObject(new
                {
                    locationId = locationId,
                    stageLocationId = locationId,
                    items = tori
                });
            }
            else
            {
                content = JsonConvert.SerializeObject(new
                {
                    locationId = locationId,
                    items = tori
                });
            }
            string result = await RequestAsync($"/transfer-orders/{transferOrderId}/receive", HttpMethodType.Put, false, true, content).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<TransferOrder>(result);
        }

        //NEW API
        public static async Task<TransferOrderResponse> CreateTransferOrderRequest(TransferOrderRequest request)
        {
            var toResp = new TransferOrderResponse();
            string content = JsonConvert.SerializeObject(request);
            string result = await RequestAsync("/transfer-orders/", HttpMethodType.Post, false, true, content).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<TransferOrderResponse>(result);
        }

        /// <summary>
        /// Rebuilds a request from the offline record and PUTs it to the new API with
        /// expectedStatusCode set, so error statuses return a body instead of throwing. A reply
        /// without a positive TransferOrderId is reparsed as an error document and raised as
        /// ApiException carrying its message, code and parameter.
        /// </summary>
        public static async Task<TransferOrderResponse> EditTransferOrderRequest(TransferOrderReceiveOffline order, List<TransferOrderRequestItem> items = null)
        {
            TransferOrderRequest request = new TransferOrderRequest();
            request.originWarehouseId = order.OriginWarehouseId;
            request.originWarehouseName = order.OriginWarehouseName;
            request.destinationWarehouseId = order.DestinationWarehouseId;
            request.destinationWarehouseName = order.DestinationWarehouseName;
            // RequiredBy is turned into text and parsed back into a DateTime. This depends on the
            // current culture's format both ways.
            request.requiredBy = DateTime.Parse(order.RequiredBy.ToString());
            request.items = items;

            var toResp = new TransferOrderResponse();
            string content = JsonConvert.SerializeObject(request);
            string result = await RequestAsync("/transfer-orders/" + order.TransferOrderId, HttpMethodType.Put, true, true, content);
            var response = JsonConvert.DeserializeObject<TransferOrderResponse>(result);
            if (response.TransferOrderId <= 0)
            {
                ErrorResponse err = JsonConvert.DeserializeObject<ErrorResponse>(result);
                throw new ApiException(err.Message, err.Code, err.Parameter);
            }
            else
            {
                return response;
            }
        }

        /// <summary>
        /// Sends only the cancelling user's id and name. Error handling matches
        /// EditTransferOrderRequest: any reply without a positive TransferOrderId becomes an
        /// ApiException.
        /// </summary>
        public static async Task<TransferOrderResponse> CancelTransferOrders(int transferOrderId, EditedOfflineTransferOrderRequest edit)
        {
            var cr = new
            {
                cancelledBy = new
                {
                    userId = edit.userId,
                    userName = edit.userName
                }
            };
            var toResp = new TransferOrderResponse();
            string content = JsonConvert.SerializeObject(cr);
            string result = await RequestAsync("/transfer-orders/" + transferOrderId + "/cancel", HttpMethodType.Put, true, true, content);

            var response = JsonConvert.DeserializeObject<TransferOrderResponse>(result);
            if (response.TransferOrderId <= 0)
            {
                ErrorResponse err = JsonConvert.DeserializeObject<ErrorResponse>(result);
                throw new ApiException(err.Message, err.Code, err.Parameter);
            }
            else
            {
                return response;
            }
        }

        /// <summary>
        /// Both list requests start before either is awaited, so they run at the same time. If
        /// either one throws, the first awaited failure propagates. The merged list holds transfer
        /// orders first, then customer orders, and a null list from either side adds nothing.
        /// </summary>
        public static async Task<List<Order>> GetOrdersAysnc(string status, bool includeAllocation = false, bool includeItems = false, bool includeAllWarehouses = false)
        {
            var customerOrdersTask = GetCustomerOrdersAsync(status, includeAllocation, includeItems, includeAllWarehouses);
            var transferOrdersTask = GetTransferOrdersAsync(status, includeAllocation, includeItems, includeAllWarehouses);
            var customerOrders = await customerOrdersTask.ConfigureAwait(false);
            var transferOrders = await transferOrdersTask.ConfigureAwait(false);

            var ret = new List<Order>();
            if (transferOrders == null)
            {
                transferOrders = new List<TransferOrder>();
            }
            foreach (var to in transferOrders)
            {
                ret.Add(new Order(to));
            }

            if (customerOrders != null)
            {
                foreach (var co in customerOrders)
                {
                    ret.Add(new Order(co));
                }
            }

            return ret;
        }

        /// <summary>
        /// Adds the two server counts. If either request reports OfflineException, the total comes
        /// from OfflineManager's local count instead, with no partial server result kept.
        /// </summary>
        public static async Task<int> GetOrdersCountAsync(string status)
        {
            try
            {
                int custCount = await GetCustomerOrdersCountAsync(status).ConfigureAwait(false);
                int trCount = await GetTransferOrdersCountAysnc(status).ConfigureAwait(false);
                return custCount + trCount;
            }
            catch (OfflineException)
            {
                return OfflineManager.GetOrdersCount();
            }
        }

        /// <summary>
        /// The customer order id takes priority. The transfer order id is used only when the
        /// customer id is zero or negative.
        /// </summary>
        public static async Task<OrderCount> GetOrderCountsByIdAsync(int customerOrderId, int transferOrderId)
        {
            if (customerOrderId > 0)
            {
                return await GetCustomerOrderCountsByIdAsync(customerOrderId).ConfigureAwait(false);
            }
            else
            {
                return await GetTransferOrderCountsByIdAsync(transferOrderId).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reads the normal-type cycle counts from the new API and returns the list inside the
        /// wrapper. The completed parameter is not sent.
        /// </summary>
        public static async Task<List<CycleCountNewRest>> GetCycleCountsNewApiAsync(bool completed = false, bool expectedStatusCode = false)
        {
            string result = await RequestAsync($"/cycle-counts/?type=normal", HttpMethodType.Get, expectedStatusCode, true).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<CCList>(result).CycleCounts;

        }

        /// <summary>
        /// When expectedStatusCode is true, the method never returns parsed counts. If the reply's
        /// JSON text contains "401", it returns an empty list, and otherwise it returns null. Only
        /// the false case deserializes the list.
        /// </summary>
        public static async Task<List<CycleCount>> GetCycleCountsAsync(bool expectedStatusCode = false, bool includeLocations = false)
        {
            string e = await RequestAsync("/cyclecounts/?includeLocations=" + includeLocations.ToString(), HttpMethodType.Get, expectedStatusCode).ConfigureAwait(false);
            if (expectedStatusCode)
            {
                if (JsonConvert.DeserializeObject(e).ToString().Contains("401"))
                {
                    return new List<CycleCount>();
                }
                return null;
            }
            return JsonConvert.DeserializeObject<List<CycleCount>>(e);
        }

        /// <summary>
        /// The location ids are sent as an array together with the claiming user.
        /// </summary>
        public static async Task<CycleCount> CreateCycleCount(List<int> locationIds, int claimerId)
        {
            string requestBody = JsonConvert.SerializeObject(new
            {
                locationIds = locationIds.ToArray(),
                claimerId = claimerId
            });
            return JsonConvert.DeserializeObject<CycleCount>(await RequestAsync("/cyclecounts/", HttpMethodType.Post, false, false, requestBody));
        }

        /// <summary>
        /// Falls back to the local cycle count total from OfflineManager when the request is
        /// offline.
        /// </summary>
        public static async Task<int> GetCycleCountsCountAsync()
        {
            try
            {
                string result = await RequestAsync("/cyclecounts/count", HttpMethodType.Get).ConfigureAwait(false);
                RestCount cc = JsonConvert.DeserializeObject<RestCount>(result);
                return cc.Count;
            }
            catch (OfflineException)
            {
                return OfflineManager.GetCycleCountsCount();
            }
        }

        public static async Task<CycleCount> GetCycleCountByIdAsync(int id)
        {
            string e = await RequestAsync("/cyclecounts/" + id, HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<CycleCount>(e);
        }

        public static async Task<UserMini> ClaimCycleCountAsync(int id)
        {
            string e = await RequestAsync("/cyclecounts/" + id + "/claim", HttpMethodType.Put).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<UserMini>(e);
        }

        public static async Task<UserMini> UnClaimCycleCountAsync(int id)
        {
            string e = await RequestAsync("/cyclecounts/" + id + "/claim", HttpMethodType.Delete).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<UserMini>(e);
        }

        /// <summary>
        /// Each fetched location is written to the local store. A location already saved offline
        /// has the server data merged into its offline record, with the item list replaced. A new
        /// location is saved as a claimed location. The returned list is the server data as
        /// deserialized.
        /// </summary>
        public static async Task<List<CycleCountLocation>> GetCycleCountLocationsByIdAsync(int id)
        {
            string a = await RequestAsync("/cyclecounts/" + id + "/locations", HttpMethodType.Get).ConfigureAwait(false);
            List<CycleCountLocation> locations = JsonConvert.DeserializeObject<List<CycleCountLocation>>(a);

            foreach (CycleCountLocation location in locations)
            {
                var hasBeenSavedOffline = CycleCountLocationCountDataAccess.IsCycleCountLocationSavedOffline(location.CycleCountLocationId, 0);

                if (hasBeenSavedOffline)
                {
                    OfflineCycleCountLocation offline = CycleCountLocationCountDataAccess.GetOfflineCycleCountLocation(location.CycleCountLocationId, id, 0, 0);

                    offline = CycleCountLocationCountDataAccess.ConvertCycleCountLocationToOffline(location, offline);
                    CycleCountLocationCountDataAccess.UpdateOfflineCycleCountLocation(offline, location.Items);
                }
                else
                {
                    CycleCountLocationCountDataAccess.SaveClaimedCycleCountLocation(location);
                }
            }

            return locations;
        }

        public static async Task<CycleCountLocation> GetCycleCountLocationAsync(int ccid, int id)
        {
            string e = await RequestAsync("/cyclecounts/" + ccid + "/locations/" + id, HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<CycleCountLocation>(e);
        }

        /// <summary>
        /// The PUT reply body is discarded. Success is signalled only by the absence of an
        /// exception.
        /// </summary>
        public static async Task ProcessCycleCountLocationAsync(int ccid, int id, List<CycleCountItemCount> items)
        {
            string c = JsonConvert.SerializeObject(items);
            await RequestAsync("/cyclecounts/" + ccid + "/locations/" + id, HttpMethodType.Put, false, false, c).ConfigureAwait(false);
        }

        public static async Task<CycleCount> UpdateNotifyEmailAsync(int ccid, string notifyEmail)
        {
            string content = JsonConvert.SerializeObject(
            new
            {
                notifyEmail = notifyEmail
            });

            string e = await RequestAsync("/cyclecounts/" + ccid + "/notifyemail", HttpMethodType.Put, false, false, content).ConfigureAwait(false);

            return JsonConvert.DeserializeObject<CycleCount>(e);
        }

        /// <summary>
        /// Returns the raw reply text of the DELETE without parsing it.
        /// </summary>
        public static async Task<string> RemoveCycleCountLocationAsync(int ccid, int id)
        {
            return await RequestAsync("/cyclecounts/" + ccid + "/locations/" + id, HttpMethodType.Delete).ConfigureAwait(false);
        }

        /// <summary>
        /// The query asks for one page ordered by SKU. With the defaults it reads
        /// "/items?&amp;page=0&amp;perpage=15&amp;order_by=SKU".
        /// </summary>
        public static async Task<List<InventoryItem>> GetItemsAsync(int Page = 0, int PerPage = 15)
        {
            List<InventoryItem> items = JsonConvert.DeserializeObject<List<InventoryItem>>(await RequestAsync("/items?&page=" + Page.ToString() + "&perpage=" + PerPage.ToString() + "&order_by=SKU", HttpMethodType.Get).ConfigureAwait(false));
            int index = 0;
            foreach (InventoryItem item in items)
            {
                // UPC is filled from the local item master only for items with a positive master
                // id. Others keep the UPC from the reply.
                if (item.IMasterId > 0)
                {
                    Data.ItemMaster iMaster = ItemMasterDataAccess.GetItemMasterById(item.IMasterId);
                    items[index].UPC = iMaster.imasterupc;
                }
                index++;
            }
            return items;

        }

        public static async Task<List<InventoryItemLocation>> GetItemLocationsAsync(int imasterid)
        {
            string content = await RequestAsync("/inventory/" + imasterid + "/locations", HttpMethodType.Get).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<InventoryItemLocation>>(content);
        }

        /// <summary>
        /// A reply that fails to deserialize is treated as no items, so the loop does nothing and
        /// an empty list is returned.
        /// </summary>
        public static async Task<List<InventoryStockAdjustItem>> GetItemLocationsSplitAsync(int imasterid)
        {
            string content = await RequestAsync("/inventory/" + imasterid + "/locations/split", HttpMethodType.Get).ConfigureAwait(false);
            List<InventoryStockAdjustItem> items = new List<InventoryStockAdjustItem>();
            try
            {
                items = JsonConvert.DeserializeObject<List<InventoryStockAdjustItem>>(content);
            }
            catch (Exception)
            {
                //empty items
            }
            // Each item is linked to a local inventory row. It reuses an existing row for the same
            // server id, or otherwise inserts a temporary row and stores the local id that
            // InsertNewInvItem returns.
            foreach (InventoryStockAdjustItem item in items)
            {
                InvItem offlineinvitemtemp = InventoryDataAccess.GetInvItemByInvItemId(item.InvItemId);
                if (offlineinvitemtemp != null)
                {
                    item.OfflineInvItemId = offlineinvitemtemp.offlineinvitemid;
                }
                else
                {
                    Data.ItemMaster im = ItemMasterDataAccess.GetItemMasterById(item.IMasterId);
                    // The new row records Expected as both delivered and stock quantity, marks the
                    // row accepted, put away and temporary, and uses the master's price. The
                    // datelost value parses to DateTime.MinValue.
                    offlineinvitemtemp = new InvItem
                    {
                        invitemid = item.InvItemId,
                        whid = App.LoggedInUser.whid,
                        imasterid = item.IMasterId,
                        deliveredquantity = item.Expected,
                        datedelivered = DateTime.UtcNow,
                        expirydate = item.ExpiryDate,
                        putaway = 1,
                        accepted = 1,
                        stockquantity = item.Expected,
                        invlocationid = Convert.ToInt32(item.LocationId),
                        targetlocationid = Convert.ToInt32(item.TargetLocationId),
                        purchasedprice = im.imasterprice,
                        lotnumber = item.LotNumber,
                        picked = 0,
                        pickedbyuserid = 0,
                        datelost = DateTime.Parse("0001-01-01 00:00:00"),
                        temp = 1
                    };
                    item.OfflineInvItemId = InventoryDataAccess.InsertNewInvItem(offlineinvitemtemp);
                }

            }
            return items;
        }


        /// <summary>
        /// Groups available serials by (item master id, location id). Tuple keys compare by value,
        /// so repeated pairs merge. The first list for a key is stored as is, and later lists for
        /// that key are appended into that same list object.
        /// </summary>
        public static async Task<Dictionary<Tuple<int, int>, List<Serial>>> GetAvailableSerialsForCustomerOrder(int coid)
        {
            string json = await RequestAsync("/serials?customer_order=" + coid.ToString(), HttpMethodType.Get).ConfigureAwait(false);
            List<AvailableSerials> available = JsonConvert.DeserializeObject<List<AvailableSerials>>(json);

            var rdict = new Dictionary<Tuple<int, int>, List<Serial>>();
            foreach (var a in available)
            {
                Tuple<int, int> key = new Tuple<int, int>(a.ItemMasterId, a.LocationId);
                if (rdict.ContainsKey(key))
                {
                    rdict[key].AddRange(a.Serials);
                }
                else
                {
                    rdict.Add(key, a.Serials);
                }
            }
            return rdict;
        }

        /// <summary>
        /// Same grouping as the customer order version, keyed by (item master id, location id), for
        /// a transfer order's serials.
        /// </summary>
        public static async Task<Dictionary<Tuple<int, int>, List<Serial>>> GetAvailableSerialsForTransferOrder(int toid)
        {
            var json = await RequestAsync("/serials?transfer_order=" + toid.ToString(), HttpMethodType.Get).ConfigureAwait(false);
            List<AvailableSerials> available = JsonConvert.DeserializeObject<List<AvailableSerials>>(json);

            var rdict = new Dictionary<Tuple<int, int>, List<Serial>>();
            foreach (var a in available)
            {
                Tuple<int, int> key = new Tuple<int, int>(a.ItemMasterId, a.LocationId);
                if (rdict.ContainsKey(key))
                {
                    rdict[key].AddRange(a.Serials);
                }
                else
                {
                    rdict.Add(key, a.Serials);
                }
            }
            return rdict;
        }

        /// <summary>
        /// Returns the raw reply text of the warehouse switch.
        /// </summary>
        public static async Task<string> ChangeWarehouse(int userId, int whid)
        {
            return await RequestAsync("/users/" + userId + "/changewarehouse/" + whid, HttpMethodType.Put).ConfigureAwait(false);
        }

        public static async Task<ZenSession> ssoMobileLogin(IdentityModel.OidcClient.LoginResult auth0LoginResult, string nonce)
        {
            var subDomain = App.Settings.webserviceurl.Split('.')[0].Split('/')[2];
            // The identity token and nonce are placed in the query without URL escaping.
            var resp = JsonConvert.DeserializeObject<ZenSessionResponse>(await RequestAsync("api/auth/sso/mobile?subdomain=" + subDomain + "&idToken=" + auth0LoginResult.IdentityToken + "&nonce=" + nonce, HttpMethodType.Get, false, false, "", true).ConfigureAwait(false));
            return resp.Session;
        }

        /// <summary>
        /// Uses the same subdomain extraction as ssoMobileLogin and asks the public endpoint for
        /// that subdomain's status.
        /// </summary>
        public static async Task<SSOStatus> GetSSOStatusForSubdomain()
        {
            var subDomain = App.Settings.webserviceurl.Split('.')[0].Split('/')[2];
            var resp = JsonConvert.DeserializeObject<SSOStatusResponse>(await RequestAsync("api/auth/sso/status?subdomain=" + subDomain, HttpMethodType.Get, false, false, "", true));
            return resp.Status;
        }

        /// <summary>
        /// The encoded database and checksum are posted together with the current session object,
        /// using the old API's SecureKey header. The reply is ignored.
        /// </summary>
        public static async Task ProcessInvDb(string encodedDb, string checkSum)
        {
            string j = JsonConvert.SerializeObject(new
            {
                ZenSession = App.restfulSession,
                pushdb = encodedDb,
                checksum = checkSum
            });
            await RequestAsync("/receiving/process", HttpMethodType.Post, false, false, j);
        }

        /// <summary>
        /// Arms oldApiPublic so that this public request gets the services/rest prefix and the
        /// session header. The query carries the session id and the three local database versions.
        /// Any failure, offline or otherwise, makes the method return null instead of throwing.
        /// </summary>
        public static async Task<ZenDatabases> GetZenDatabases()
        {
            oldApiPublic = true;
            string sessionId = App.restfulSession.id;
            int coreVersion = Pelviria.Data.CoreDataAccess.GetVersion();
            int inventoryVersion = Pelviria.Data.InventoryDataAccess.GetVersion();
            int referenceVersion = Pelviria.Data.ReferenceDataAccess.GetVersion();
            // For example, session "s1" with versions 3, 4 and 5 gives
            // "/users/dbs?sessionId=s1&coreversion=3&inventoryversion=4&referenceversion=5".
            string uriPath = String.Format("/users/dbs?sessionId={0}&coreversion={1}&inventoryversion={2}&referenceversion={3}", sessionId, coreVersion, inventoryVersion, referenceVersion);
            ZenDatabases zenPushLocation;
            try
            {
                string uriresult = await RequestAsync(uriPath, HttpMethodType.Get, false, false, "", true);
                zenPushLocation = JsonConvert.DeserializeObject<ZenDatabases>(uriresult);
            }
            catch (Exception ex)
            {
                string mess = ex.Message;
                zenPushLocation = null;
            }
            return zenPushLocation;
        }

    }
}
