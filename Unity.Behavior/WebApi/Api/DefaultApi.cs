using System;
using System.Threading.Tasks;
using Unity.Behavior.WebApi.Client;
using Unity.Behavior.WebApi.Model;

namespace Unity.Behavior.WebApi.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal partial class DefaultApi : IDisposable, IDefaultApi, IDefaultApiSync, IApiAccessor, IDefaultApiAsync
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultApi"/> class
        /// using Configuration.Default
        /// </summary>
        /// <returns></returns>
        public DefaultApi() : this((string)null)
        {
        }

        /// <summary>
        /// The field starts as a factory that always returns null, so the property never returns
        /// null even before a constructor runs. Every constructor then replaces it with
        /// Configuration.DefaultExceptionFactory, so a null result from the factory is the only
        /// thing that lets a finished response through.
        /// </summary>
        private ExceptionFactory _exceptionFactory = (name, response) => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultApi"/> class
        /// </summary>
        /// <param name="basePath">api base path (optional)</param>
        /// <returns></returns>
        public DefaultApi(String basePath)
        {
            // The global configuration is merged with one that sets only BasePath, so a null
            // basePath leaves whatever base path the global instance holds. The ApiClient is built
            // from the merged base path, not from the argument, so both sources feed the address
            // used.
            this.Configuration = Unity.Behavior.WebApi.Client.Configuration.MergeConfigurations(
                GlobalConfiguration.Instance,
                new Client.Configuration { BasePath = basePath }
            );
            // One ApiClient instance serves as both the synchronous and the asynchronous client.
            // This instance is the one Dispose releases, so it is owned by this object.
            this.ApiClient = new ApiClient(this.Configuration.BasePath);
            this.Client = this.ApiClient;
            this.AsynchronousClient = this.ApiClient;
            this.ExceptionFactory = Unity.Behavior.WebApi.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultApi"/> class using Configuration object
        /// </summary>
        /// <param name="configuration">An instance of Configuration</param>
        /// <returns></returns>
        public DefaultApi(Client.Configuration configuration)
        {
            // Unlike the string constructor, this one demands a configuration; a null argument is
            // rejected here before any merge happens.
            if (configuration == null) throw new ArgumentNullException("configuration");

            // The caller's configuration is merged over GlobalConfiguration.Instance rather than
            // used on its own, so settings missing from it are filled from the global instance.
            this.Configuration = Unity.Behavior.WebApi.Client.Configuration.MergeConfigurations(
                GlobalConfiguration.Instance,
                configuration
            );
            this.ApiClient = new ApiClient(this.Configuration.BasePath);
            this.Client = this.ApiClient;
            this.AsynchronousClient = this.ApiClient;
            this.ExceptionFactory = Unity.Behavior.WebApi.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultApi"/> class
        /// using a Configuration object and client instance.
        /// </summary>
        /// <param name="client">The client interface for synchronous API access.</param>
        /// <param name="asyncClient">The client interface for asynchronous API access.</param>
        /// <param name="configuration">The configuration object.</param>
        public DefaultApi(ISynchronousClient client, IAsynchronousClient asyncClient, IReadableConfiguration configuration)
        {
            // All three arguments are required. None of them are merged or wrapped; the given
            // objects are stored as passed.
            if (client == null) throw new ArgumentNullException("client");
            if (asyncClient == null) throw new ArgumentNullException("asyncClient");
            if (configuration == null) throw new ArgumentNullException("configuration");

            // No ApiClient is created on this path, so ApiClient stays null and Dispose has
            // nothing of its own to release. The caller keeps ownership of the clients passed in.
            this.Client = client;
            this.AsynchronousClient = asyncClient;
            this.Configuration = configuration;
            this.ExceptionFactory = Unity.Behavior.WebApi.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Disposes resources if they were created by us
        /// </summary>
        public void Dispose()
        {
            // The null-conditional call makes Dispose a no-op when the clients were supplied from
            // outside. If ApiClient has been assigned later through its setter, that instance is
            // disposed here too.
            this.ApiClient?.Dispose();
        }

        /// <summary>
        /// This property holds only the ApiClient built by the string or Configuration
        /// constructors. Client and AsynchronousClient are the ones actually used to send requests,
        /// so replacing this property alone does not change where requests go.
        /// </summary>
        public ApiClient ApiClient { get; set; }
        /// <summary>
        /// Gets the asynchronous client
        /// </summary>
        /// <value>An instance of the IAsynchronousClient</value>
        public IAsynchronousClient AsynchronousClient { get; set; }

        /// <summary>
        /// Gets the synchronous client
        /// </summary>
        /// <value>An instance of the ISynchronousClient</value>
        public ISynchronousClient Client { get; set; }

        /// <summary>
        /// Gets the base path of the API client.
        /// </summary>
        /// <value>The base path</value>
        public String GetBasePath()
        {
            // The base path is read from the current Configuration, not from the ApiClient. After
            // Configuration is reassigned the two can differ.
            return this.Configuration.BasePath;
        }

        /// <summary>
        /// Gets or sets the configuration object
        /// </summary>
        /// <value>An instance of the Configuration</value>
        public IReadableConfiguration Configuration { get; set; }

        /// <summary>
        /// Provides a factory method hook for the creation of exceptions.
        /// </summary>
        public Unity.Behavior.WebApi.Client.ExceptionFactory ExceptionFactory
        {
            get
            {
                // The getter rejects a delegate combined from several factories because each call
                // site reads it and calls it once, expecting a single exception or null back.
                // Every API method reads this property, so a multicast value assigned here makes
                // every request fail with InvalidOperationException rather than just the request
                // that hit an error.
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    // This check runs on every read, so it fires on the first request made after
                    // such a delegate was assigned, not when it was assigned.
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }
                return _exceptionFactory;
            }
            set { _exceptionFactory = value; }
        }

        /// <summary>
        /// Generate Behavior Graph 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionCodeRepairRequest">actionCodeRepairRequest or null to ignore</param>
        /// <returns>BehaviorFlow</returns>
        [System.Obsolete]
        public object ActionCodeRepairMuseAgentCodeRepairPost(ActionCodeRepairRequest actionCodeRepairRequest)
        {
            // Only the response body is returned; status code and headers stay on the ApiResponse.
            // Callers that need them use the WithHttpInfo variant. Errors from the factory are
            // thrown from inside that call, before Data is read.
            ApiResponse<object> localVarResponse = ActionCodeRepairMuseAgentCodeRepairPostWithHttpInfo(actionCodeRepairRequest);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Generate Behavior Graph 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionCodeRepairRequest">actionCodeRepairRequest or null to ignore</param>
        /// <returns>ApiResponse of Object(BehaviorFlow)</returns>
        [System.Obsolete]
        public ApiResponse<object> ActionCodeRepairMuseAgentCodeRepairPostWithHttpInfo(ActionCodeRepairRequest actionCodeRepairRequest)
        {
            // verify the required parameter 'actionCodeRepairRequest' is set
            if (actionCodeRepairRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'actionCodeRepairRequest' when calling DefaultApi->ActionCodeRepairMuseAgentCodeRepairPost");

            // A fresh RequestOptions is built per call, so headers and query parameters from one
            // request never carry over into the next.
            Unity.Behavior.WebApi.Client.RequestOptions localVarRequestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            // Both lists hold a single JSON type. The header is only set when the selector returns
            // a non-null value, so the request can go out without a Content-Type header.
            string[] _contentTypes = new string[] {
                "application/json"
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            // The Accept header follows the same rule; a null selection leaves it unset.
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The request object becomes the body as is. The null check above guarantees a body is
            // always present, and a missing request is reported as an ApiException with status 400
            // without any network call.
            localVarRequestOptions.Data = actionCodeRepairRequest;
            // The access token, when one is configured, is attached twice: once as an
            // "access_token" header and once as an "access_token" query parameter. Both checks
            // call GetApiKeyWithPrefix separately, so the header and the query value come from the
            // same configuration read. A null or empty token skips both, and the request goes out
            // with no token at all.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                // ParameterToMultiMap is given an empty collection format because the token is a
                // single value. The result is added to QueryParameters, so the token also ends up
                // in the request URL.
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = this.Client.Post<object>("/muse/agent/code_repair", localVarRequestOptions, this.Configuration);
            // The response is returned to the caller only after the exception factory has seen it.
            // When the factory returns an exception for this operation name, that exception is
            // thrown and the response is not returned. When ExceptionFactory has been set to null,
            // every response is returned as is, whatever its status.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ActionCodeRepairMuseAgentCodeRepairPost", localVarResponse);
                if (exception != null) throw exception;
            }

            // The full response is returned, including the deserialized body typed as object. The
            // body is not converted to a concrete model here.
            return localVarResponse;
        }

        /// <summary>
        /// Generate Behavior Graph 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionCodeRepairRequest">actionCodeRepairRequest or null to ignore</param>
        /// <param name="cancellationToken">Token that enables callers to cancel the request.</param>
        /// <returns>Task of BehaviorFlow</returns>
        [System.Obsolete]
        public async System.Threading.Tasks.Task<object> ActionCodeRepairMuseAgentCodeRepairPostAsync(ActionCodeRepairRequest actionCodeRepairRequest, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // ConfigureAwait(false) lets the continuation run without returning to the captured
            // context, which matters when this is awaited from the editor's main thread.
            ApiResponse<object> localVarResponse = await ActionCodeRepairMuseAgentCodeRepairPostWithHttpInfoAsync(actionCodeRepairRequest, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Generate Behavior Graph 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionCodeRepairRequest">actionCodeRepairRequest or null to ignore</param>
        /// <param name="cancellationToken">Token that enables callers to cancel the request.</param>
        /// <returns>Task of ApiResponse (BehaviorFlow)</returns>
        [System.Obsolete]
        public async System.Threading.Tasks.Task<Unity.Behavior.WebApi.Client.ApiResponse<object>> ActionCodeRepairMuseAgentCodeRepairPostWithHttpInfoAsync(ActionCodeRepairRequest actionCodeRepairRequest, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // verify the required parameter 'actionCodeRepairRequest' is set
            if (actionCodeRepairRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'actionCodeRepairRequest' when calling DefaultApi->ActionCodeRepairMuseAgentCodeRepairPost");

            // The async path builds the request exactly as the synchronous one does; only the send
            // step differs, so changes to headers or authentication need to be made in both.
            Unity.Behavior.WebApi.Client.RequestOptions localVarRequestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.Data = actionCodeRepairRequest;
            // The same double attachment of the token applies here: header and query parameter, or
            // neither when the token is null or empty.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.PostAsync<object>("/muse/agent/code_repair", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // A response that completes is still checked by the factory, so an error status
            // surfaces as a thrown exception from the awaited task.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ActionCodeRepairMuseAgentCodeRepairPost", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Generate Behavior Graph 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionCodeRepairRequest">actionCodeRepairRequest or null to ignore</param>
        /// <returns>BehaviorFlow</returns>
        public object ActionCodeRepairV1MuseAgentCodeRepairPost(ActionCodeRepairRequest actionCodeRepairRequest)
        {
            // This versioned variant sends to the "/v1" path; the request shape and the handling
            // of the response match the unversioned method.
            Client.ApiResponse<object> localVarResponse = ActionCodeRepairV1MuseAgentCodeRepairPostWithHttpInfo(actionCodeRepairRequest);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Generate Behavior Graph 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionCodeRepairRequest">actionCodeRepairRequest or null to ignore</param>
        /// <returns>ApiResponse of Object(BehaviorFlow)</returns>
        public Client.ApiResponse<object> ActionCodeRepairV1MuseAgentCodeRepairPostWithHttpInfo(ActionCodeRepairRequest actionCodeRepairRequest)
        {
            // verify the required parameter 'actionCodeRepairRequest' is set
            if (actionCodeRepairRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'actionCodeRepairRequest' when calling DefaultApi->ActionCodeRepairV1MuseAgentCodeRepairPost");

            // Request building matches the unversioned endpoint. Only the path and the operation
            // name given to the exception factory differ, so an exception factory keyed on names
            // sees this as a separate operation.
            Client.RequestOptions localVarRequestOptions = new Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.Data = actionCodeRepairRequest;
            // The token is again added both as a header and as a query parameter, each only when
            // non-empty.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = this.Client.Post<object>("/v1/muse/agent/code_repair", localVarRequestOptions, this.Configuration);
            // The operation name includes "V1", which keeps errors from this endpoint
            // distinguishable from those of the unversioned one.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ActionCodeRepairV1MuseAgentCodeRepairPost", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Generate Behavior Graph 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionCodeRepairRequest">actionCodeRepairRequest or null to ignore</param>
        /// <param name="cancellationToken">Token that enables callers to cancel the request.</param>
        /// <returns>Task of BehaviorFlow</returns>
        public async System.Threading.Tasks.Task<object> ActionCodeRepairV1MuseAgentCodeRepairPostAsync(ActionCodeRepairRequest actionCodeRepairRequest, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Only Data is returned; any exception produced by the factory is raised while
            // awaiting the inner call.
            Client.ApiResponse<object> localVarResponse = await ActionCodeRepairV1MuseAgentCodeRepairPostWithHttpInfoAsync(actionCodeRepairRequest, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Generate Behavior Graph 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionCodeRepairRequest">actionCodeRepairRequest or null to ignore</param>
        /// <param name="cancellationToken">Token that enables callers to cancel the request.</param>
        /// <returns>Task of ApiResponse (BehaviorFlow)</returns>
        public async System.Threading.Tasks.Task<Client.ApiResponse<object>> ActionCodeRepairV1MuseAgentCodeRepairPostWithHttpInfoAsync(ActionCodeRepairRequest actionCodeRepairRequest, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // verify the required parameter 'actionCodeRepairRequest' is set
            if (actionCodeRepairRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'actionCodeRepairRequest' when calling DefaultApi->ActionCodeRepairV1MuseAgentCodeRepairPost");

            // The asynchronous versioned call builds the same options as its synchronous
            // counterpart.
            Client.RequestOptions localVarRequestOptions = new Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.Data = actionCodeRepairRequest;
            // Header and query token follow the same rule as every other endpoint in this class.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.PostAsync<object>("/v1/muse/agent/code_repair", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // Errors are turned into exceptions after the await, using the "V1" operation name.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ActionCodeRepairV1MuseAgentCodeRepairPost", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Create a behavior graph from user input
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionRequest">actionRequest or null to ignore</param>
        /// <returns>BehaviorFlow</returns>
        [System.Obsolete]
        public object ActionMuseAgentActionPost(ActionRequest actionRequest)
        {
            // Returns the response body only. A null actionRequest is rejected with status 400
            // before anything is sent.
            ApiResponse<object> localVarResponse = ActionMuseAgentActionPostWithHttpInfo(actionRequest);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Create a behavior graph from user input
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionRequest">actionRequest or null to ignore</param>
        /// <returns>ApiResponse of Object(BehaviorFlow)</returns>
        [System.Obsolete]
        public ApiResponse<object> ActionMuseAgentActionPostWithHttpInfo(ActionRequest actionRequest)
        {
            // verify the required parameter 'actionRequest' is set
            if (actionRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'actionRequest' when calling DefaultApi->ActionMuseAgentActionPost");

            // Per-call options, as with every endpoint here, so nothing is shared between
            // requests.
            Unity.Behavior.WebApi.Client.RequestOptions localVarRequestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The action request is sent as the JSON body.
            localVarRequestOptions.Data = actionRequest;
            // The token is sent in a header and a query parameter when non-empty; without one the
            // request is made unauthenticated.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = this.Client.Post<object>("/muse/agent/action", localVarRequestOptions, this.Configuration);
            // The factory sees the response under the name "ActionMuseAgentActionPost".
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ActionMuseAgentActionPost", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Create a behavior graph from user input
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionRequest">actionRequest or null to ignore</param>
        /// <param name="cancellationToken">Token that enables callers to cancel the request.</param>
        /// <returns>Task of BehaviorFlow</returns>
        [System.Obsolete]
        public async System.Threading.Tasks.Task<object> ActionMuseAgentActionPostAsync(ActionRequest actionRequest, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Awaits the full response and hands back just its body.
            ApiResponse<object> localVarResponse = await ActionMuseAgentActionPostWithHttpInfoAsync(actionRequest, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Create a behavior graph from user input
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionRequest">actionRequest or null to ignore</param>
        /// <param name="cancellationToken">Token that enables callers to cancel the request.</param>
        /// <returns>Task of ApiResponse (BehaviorFlow)</returns>
        [System.Obsolete]
        public async System.Threading.Tasks.Task<Unity.Behavior.WebApi.Client.ApiResponse<object>> ActionMuseAgentActionPostWithHttpInfoAsync(ActionRequest actionRequest, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // verify the required parameter 'actionRequest' is set
            if (actionRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'actionRequest' when calling DefaultApi->ActionMuseAgentActionPost");

            // The asynchronous path mirrors the synchronous one line for line until the send.
            Unity.Behavior.WebApi.Client.RequestOptions localVarRequestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.Data = actionRequest;
            // Same double token placement as the synchronous version.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.PostAsync<object>("/muse/agent/action", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // Cancellation is handled by the asynchronous client; this check only sees completed
            // responses.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ActionMuseAgentActionPost", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Create a behavior graph from user input
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionRequest">actionRequest or null to ignore</param>
        /// <returns>BehaviorFlow</returns>
        public object ActionV1MuseAgentActionPost(ActionRequest actionRequest)
        {
            // Versioned action endpoint; only the body is returned.
            Client.ApiResponse<object> localVarResponse = ActionV1MuseAgentActionPostWithHttpInfo(actionRequest);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Create a behavior graph from user input
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionRequest">actionRequest or null to ignore</param>
        /// <returns>ApiResponse of Object(BehaviorFlow)</returns>
        public Client.ApiResponse<object> ActionV1MuseAgentActionPostWithHttpInfo(ActionRequest actionRequest)
        {
            // verify the required parameter 'actionRequest' is set
            if (actionRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'actionRequest' when calling DefaultApi->ActionV1MuseAgentActionPost");

            // Options are rebuilt each call for the "/v1" action endpoint.
            Client.RequestOptions localVarRequestOptions = new Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.Data = actionRequest;
            // Token handling is identical to the unversioned action call.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = this.Client.Post<object>("/v1/muse/agent/action", localVarRequestOptions, this.Configuration);
            // The "V1" operation name lets the factory tell the two action endpoints apart.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ActionV1MuseAgentActionPost", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Create a behavior graph from user input
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionRequest">actionRequest or null to ignore</param>
        /// <param name="cancellationToken">Token that enables callers to cancel the request.</param>
        /// <returns>Task of BehaviorFlow</returns>
        public async System.Threading.Tasks.Task<object> ActionV1MuseAgentActionPostAsync(ActionRequest actionRequest, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Returns just the body of the asynchronous versioned call.
            Client.ApiResponse<object> localVarResponse = await ActionV1MuseAgentActionPostWithHttpInfoAsync(actionRequest, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Create a behavior graph from user input
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionRequest">actionRequest or null to ignore</param>
        /// <param name="cancellationToken">Token that enables callers to cancel the request.</param>
        /// <returns>Task of ApiResponse (BehaviorFlow)</returns>
        public async System.Threading.Tasks.Task<Client.ApiResponse<object>> ActionV1MuseAgentActionPostWithHttpInfoAsync(ActionRequest actionRequest, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // verify the required parameter 'actionRequest' is set
            if (actionRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'actionRequest' when calling DefaultApi->ActionV1MuseAgentActionPost");

            // Same request building as the synchronous versioned action call.
            Client.RequestOptions localVarRequestOptions = new Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.Data = actionRequest;
            // The token is placed in both header and query when available.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.PostAsync<object>("/v1/muse/agent/action", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // Completed responses pass through the factory before being returned.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ActionV1MuseAgentActionPost", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Route user prompt to different LLM agents 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="chatRequest">chatRequest or null to ignore</param>
        /// <returns>string</returns>
        [System.Obsolete]
        public object ChatMuseChatPost(ChatRequest chatRequest)
        {
            // The chat endpoint returns its body typed as object, even though the documented
            // result is a string, so callers cast it themselves.
            ApiResponse<object> localVarResponse = ChatMuseChatPostWithHttpInfo(chatRequest);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Route user prompt to different LLM agents 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="chatRequest">chatRequest or null to ignore</param>
        /// <returns>ApiResponse of Object(string)</returns>
        [System.Obsolete]
        public ApiResponse<object> ChatMuseChatPostWithHttpInfo(ChatRequest chatRequest)
        {
            // verify the required parameter 'chatRequest' is set
            if (chatRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'chatRequest' when calling DefaultApi->ChatMuseChatPost");

            // Chat requests use the same JSON content negotiation as the action endpoints.
            Unity.Behavior.WebApi.Client.RequestOptions localVarRequestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The chat request is the body; a null request never reaches this point.
            localVarRequestOptions.Data = chatRequest;
            // Header and query token, each only when the token is non-empty.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = this.Client.Post<object>("/muse/chat", localVarRequestOptions, this.Configuration);
            // The factory sees chat responses under "ChatMuseChatPost".
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ChatMuseChatPost", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Route user prompt to different LLM agents 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="chatRequest">chatRequest or null to ignore</param>
        /// <param name="cancellationToken">Token that enables callers to cancel the request.</param>
        /// <returns>Task of string</returns>
        [System.Obsolete]
        public async System.Threading.Tasks.Task<object> ChatMuseChatPostAsync(ChatRequest chatRequest, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Awaits the chat call and returns the body typed as object.
            ApiResponse<object> localVarResponse = await ChatMuseChatPostWithHttpInfoAsync(chatRequest, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Route user prompt to different LLM agents 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="chatRequest">chatRequest or null to ignore</param>
        /// <param name="cancellationToken">Token that enables callers to cancel the request.</param>
        /// <returns>Task of ApiResponse (string)</returns>
        [System.Obsolete]
        public async System.Threading.Tasks.Task<Unity.Behavior.WebApi.Client.ApiResponse<object>> ChatMuseChatPostWithHttpInfoAsync(ChatRequest chatRequest, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // verify the required parameter 'chatRequest' is set
            if (chatRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'chatRequest' when calling DefaultApi->ChatMuseChatPost");

            // The asynchronous chat call builds the same options as the synchronous one.
            Unity.Behavior.WebApi.Client.RequestOptions localVarRequestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.Data = chatRequest;
            // Same token placement as every other endpoint.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.PostAsync<object>("/muse/chat", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // Completed chat responses are checked by the factory before being returned.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ChatMuseChatPost", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Route user prompt to different LLM agents 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="chatRequest">chatRequest or null to ignore</param>
        /// <returns>string</returns>
        public object ChatV1MuseChatPost(ChatRequest chatRequest)
        {
            // Versioned chat endpoint; the body is returned typed as object.
            Client.ApiResponse<object> localVarResponse = ChatV1MuseChatPostWithHttpInfo(chatRequest);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Route user prompt to different LLM agents 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="chatRequest">chatRequest or null to ignore</param>
        /// <returns>ApiResponse of Object(string)</returns>
        public Client.ApiResponse<object> ChatV1MuseChatPostWithHttpInfo(ChatRequest chatRequest)
        {
            // verify the required parameter 'chatRequest' is set
            if (chatRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'chatRequest' when calling DefaultApi->ChatV1MuseChatPost");

            // Options for the "/v1/muse/chat" path are built per call.
            Client.RequestOptions localVarRequestOptions = new Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.Data = chatRequest;
            // The token is attached as header and as query parameter when it is present.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = this.Client.Post<object>("/v1/muse/chat", localVarRequestOptions, this.Configuration);
            // The "V1" operation name separates this endpoint's errors from the unversioned chat
            // call.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ChatV1MuseChatPost", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Route user prompt to different LLM agents 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="chatRequest">chatRequest or null to ignore</param>
        /// <param name="cancellationToken">Token that enables callers to cancel the request.</param>
        /// <returns>Task of string</returns>
        public async System.Threading.Tasks.Task<object> ChatV1MuseChatPostAsync(ChatRequest chatRequest, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // The asynchronous versioned chat returns only the body of the awaited response, using
            // ConfigureAwait(false) like the other asynchronous methods.
            Client.ApiResponse<object> localVarResponse = await ChatV1MuseChatPostWithHttpInfoAsync(chatRequest, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }
    }
}
