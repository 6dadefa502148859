/*
 * Wraps the service's opt, topic and health routes as typed calls on DefaultApi. Each route comes
 * in four forms: sync and async request builders that return the full ApiResponse, and thin sync
 * and async wrappers that return only its Data. Every builder works in the same order. It creates
 * a fresh RequestOptions and sets Content-Type and Accept from fixed lists. It then adds any path,
 * query, body and access_token values, sends the request through Client or AsynchronousClient with
 * the shared Configuration, and lets ExceptionFactory turn the response into a thrown exception.
 * The unprefixed opt and topic routes carry the Obsolete mark, and /v1 twins exist for the opt and
 * topic reads. Health calls attach no access_token.
 */
using System;
using System.Collections.Generic;
using Unity.Behavior.WebApi.Client;
using Unity.Behavior.WebApi.Model;

namespace Unity.Behavior.WebApi.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal partial class DefaultApi : IDisposable, IDefaultApi, IDefaultApiSync, IApiAccessor, IDefaultApiAsync
    {
        /// <summary> Get Opt </summary><returns>Dictionary&lt;string, OptDecision&gt;</returns>
        [Obsolete]
        public Dictionary<string, OptDecision> GetOptMuseOptGet()
        {
            // Delegates to the WithHttpInfo form, so request building and the ExceptionFactory
            // check live in one place. This wrapper keeps only the deserialized body and drops the
            // rest of the ApiResponse.
            ApiResponse<Dictionary<string, OptDecision>> localVarResponse = GetOptMuseOptGetWithHttpInfo();
            // No further check runs here. Any exception from ExceptionFactory has already been
            // thrown inside the WithHttpInfo call, so reaching this line means the factory, if
            // set, accepted the response.
            return localVarResponse.Data;
        }

        /// <summary> Get Opt </summary><returns>ApiResponse of Dictionary&lt;string, OptDecision&gt;</returns>
        [Obsolete]
        public ApiResponse<Dictionary<string, OptDecision>> GetOptMuseOptGetWithHttpInfo()
        {
            // No required parameters, so path remains unchanged

            RequestOptions localVarRequestOptions = new RequestOptions();

            // Empty because this GET sends no body, so the selector has nothing to choose from.
            // When it yields null, the guard below leaves the request without a Content-Type
            // header.
            String[] _contentTypes = new String[]
            {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            // The null guard stops a missing choice from becoming a header entry with a null
            // value. Entries in HeaderParameters are what the client reads when it sends.
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
                    "application/json"
            };
            // The only accepted type is application/json. The client is asked to deserialize the
            // reply into Dictionary<string, OptDecision>.
            var localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);


            // Configuration.GetApiKeyWithPrefix is called anew for this check and again for the
            // add. When it returns null or an empty string, neither the header nor the query entry
            // is added, and the request goes out with no token at all.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                // Header copy of the token, stored under the header name access_token.
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            // Same condition as above, so a present token is sent twice: once as the access_token
            // header and once as an access_token query parameter.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                // ParameterToMultiMap gets an empty collection format and the name access_token,
                // and its result is appended to QueryParameters. For example, a configured value
                // "abc" adds a query entry access_token holding "abc".
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = this.Client.Get<Dictionary<string, OptDecision>>("/muse/opt", localVarRequestOptions, this.Configuration);

            // ExceptionFactory is an optional hook. When it is null, nothing in this method
            // inspects the response, and it is returned as the client produced it.
            if (ExceptionFactory != null)
            {
                // The operation name passed is the public method name without the WithHttpInfo
                // suffix, so one shared factory can tell which call produced the response.
                Exception _exception = ExceptionFactory("GetOptMuseOptGet", localVarResponse);
                // A null result means the factory accepted the response, and the method carries on
                // to return it.
                if (_exception != null) throw _exception;
            }

            // The caller gets the whole ApiResponse; GetOptMuseOptGet above keeps only its Data.
            return localVarResponse;
        }

        /// <summary> Get Opt  </summary><returns>Task of Dictionary&lt;string, OptDecision&gt;</returns>
        [Obsolete]
        public async System.Threading.Tasks.Task<Dictionary<string, OptDecision>> GetOptMuseOptGetAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context. The cancellation token is passed through unchanged to the
            // request.
            ApiResponse<Dictionary<string, OptDecision>> localVarResponse = await GetOptMuseOptGetWithHttpInfoAsync(cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary> Get Opt  </summary><returns>Task of ApiResponse (Dictionary&lt;string, OptDecision&gt;)</returns>
        [Obsolete]
        public async System.Threading.Tasks.Task<ApiResponse<Dictionary<string, OptDecision>>> GetOptMuseOptGetWithHttpInfoAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // No required parameters, so path remains unchanged

            RequestOptions localVarRequestOptions = new RequestOptions();

            // This body mirrors GetOptMuseOptGetWithHttpInfo step for step. A change to this
            // route's headers or token handling must be made in both forms to keep them in step.
            String[] _contentTypes = new String[]
            {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
                    "application/json"
            };
            var localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);


            // Same token handling as the sync form: check for null or empty, then add the value to
            // both headers and query.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.GetAsync<Dictionary<string, OptDecision>>("/muse/opt", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The factory receives the same operation name as the sync form, so it cannot tell
            // sync and async calls apart by name.
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("GetOptMuseOptGet", localVarResponse);
                if (_exception != null) throw _exception;
            }

            // The task completes with the full ApiResponse, once the factory, if set, has returned
            // null.
            return localVarResponse;
        }

        /// <summary> Get Opt </summary><returns>Dictionary&lt;string, OptDecision&gt;</returns>
        public Dictionary<string, OptDecision> GetOptV1MuseOptGet()
        {
            // Same flow as GetOptMuseOptGet, but it goes through the /v1/muse/opt route, which
            // carries no Obsolete mark.
            ApiResponse<Dictionary<string, OptDecision>> localVarResponse = GetOptV1MuseOptGetWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary> Get Opt </summary><returns>ApiResponse of Dictionary&lt;string, OptDecision&gt;</returns>
        public ApiResponse<Dictionary<string, OptDecision>> GetOptV1MuseOptGetWithHttpInfo()
        {
            // No required parameters, so path remains unchanged

            RequestOptions localVarRequestOptions = new RequestOptions();

            // Apart from the route path and the operation name given to ExceptionFactory, this
            // builder is identical to GetOptMuseOptGetWithHttpInfo.
            String[] _contentTypes = new String[]
            {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
                    "application/json"
            };
            var localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);


            // The token is added here too, both as a header and as a query entry, whenever
            // Configuration yields a non-empty value.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = this.Client.Get<Dictionary<string, OptDecision>>("/v1/muse/opt", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                // The name GetOptV1MuseOptGet differs from the unversioned one, so a factory keyed
                // by name can treat the two routes differently.
                Exception _exception = ExceptionFactory("GetOptV1MuseOptGet", localVarResponse);
                if (_exception != null) throw _exception;
            }

            // Returns the full ApiResponse for the /v1 route.
            return localVarResponse;
        }

        /// <summary> Get Opt  </summary><returns>Task of Dictionary&lt;string, OptDecision&gt;</returns>
        public async System.Threading.Tasks.Task<Dictionary<string, OptDecision>> GetOptV1MuseOptGetAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // Awaits the /v1 builder with the caller's cancellation token and
            // ConfigureAwait(false), like the unversioned async wrapper.
            ApiResponse<Dictionary<string, OptDecision>> localVarResponse = await GetOptV1MuseOptGetWithHttpInfoAsync(cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;
        }

        /// <summary> Get Opt  </summary><returns>Task of ApiResponse (Dictionary&lt;string, OptDecision&gt;)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<Dictionary<string, OptDecision>>> GetOptV1MuseOptGetWithHttpInfoAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // No required parameters, so path remains unchanged

            RequestOptions localVarRequestOptions = new RequestOptions();

            // Mirrors the sync /v1 builder. Only the client call differs, using
            // AsynchronousClient.GetAsync with the cancellation token.
            String[] _contentTypes = new String[]
            {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
                    "application/json"
            };
            var localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);


            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.GetAsync<Dictionary<string, OptDecision>>("/v1/muse/opt", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                // Same operation name as the sync /v1 form, GetOptV1MuseOptGet.
                Exception _exception = ExceptionFactory("GetOptV1MuseOptGet", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary> Get Topic </summary>
        /// <param name="conversationId"></param>
        /// <param name="organizationId"></param><returns>string</returns>
        [Obsolete]
        public string GetTopicMuseTopicConversationIdGet(string conversationId, string organizationId)
        {
            // Both identifiers are forwarded unchanged. The null checks happen in the WithHttpInfo
            // form, which throws before any request is built.
            ApiResponse<string> localVarResponse = GetTopicMuseTopicConversationIdGetWithHttpInfo(conversationId, organizationId);
            return localVarResponse.Data;
        }

        /// <summary> Get Topic </summary>
        /// <param name="conversationId"></param>
        /// <param name="organizationId"></param><returns>ApiResponse of string</returns>
        [Obsolete]
        public ApiResponse<string> GetTopicMuseTopicConversationIdGetWithHttpInfo(string conversationId, string organizationId)
        {
            // verify the required parameter 'conversationId' is set
            if (conversationId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'conversationId' when calling DefaultApi->GetTopicMuseTopicConversationIdGet");
            // verify the required parameter 'organizationId' is set
            if (organizationId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'organizationId' when calling DefaultApi->GetTopicMuseTopicConversationIdGet");

            // Options are created only after both null checks pass, so a rejected call never
            // reaches the client. An empty string passes those checks, since only null is tested,
            // and an ApiException with status 400 is raised for a null value.
            RequestOptions localVarRequestOptions = new RequestOptions();

            // No body on this GET, so the content type list is empty, as in the opt reads.
            String[] _contentTypes = new String[]
            {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
                    "application/json"
            };
            // The Accept header asks for JSON, while the call deserializes into a string.
            var localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The value is stored under conversation_id, the same name as the {conversation_id}
            // placeholder in the route template passed to Client.Get below.
            localVarRequestOptions.PathParameters.Add("conversation_id", ClientUtils.ParameterToString(conversationId, null));
            // organizationId goes into the query string under organization_id rather than into the
            // path. With a token configured, the query then holds both organization_id and
            // access_token entries.
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "organization_id", organizationId));
            // Token handling is the same as in the opt builders: when Configuration yields a
            // non-empty value, it is sent both as a header and as a query entry.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }

            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = this.Client.Get<string>("/muse/topic/{conversation_id}", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                // The operation name matches the public sync method,
                // GetTopicMuseTopicConversationIdGet.
                Exception _exception = ExceptionFactory("GetTopicMuseTopicConversationIdGet", localVarResponse);
                if (_exception != null) throw _exception;
            }

            // The full ApiResponse is returned, its Data being the reply deserialized as a string.
            return localVarResponse;
        }

        /// <summary> Get Topic  </summary><param name="conversationId"></param>
        /// <param name="organizationId"></param><returns>Task of string</returns>
        [Obsolete]
        public async System.Threading.Tasks.Task<string> GetTopicMuseTopicConversationIdGetAsync(string conversationId, string organizationId, System.Threading.CancellationToken cancellationToken = default)
        {
            // Passes both identifiers and the cancellation token straight to the async builder,
            // which performs the null checks.
            ApiResponse<string> localVarResponse = await GetTopicMuseTopicConversationIdGetWithHttpInfoAsync(conversationId, organizationId, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary> Get Topic  </summary>
        /// <param name="conversationId"></param>
        /// <param name="organizationId"></param><returns>Task of ApiResponse (string)</returns>
        [Obsolete]
        public async System.Threading.Tasks.Task<ApiResponse<string>> GetTopicMuseTopicConversationIdGetWithHttpInfoAsync(string conversationId, string organizationId, System.Threading.CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'conversationId' is set
            if (conversationId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'conversationId' when calling DefaultApi->GetTopicMuseTopicConversationIdGet");
            // verify the required parameter 'organizationId' is set
            if (organizationId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'organizationId' when calling DefaultApi->GetTopicMuseTopicConversationIdGet");

            // The async form repeats the sync null checks and their ApiException(400) messages, so
            // neither form sends a request with a null identifier.
            RequestOptions localVarRequestOptions = new RequestOptions();

            String[] _contentTypes = new String[]
            {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
                    "application/json"
            };
            var localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Same path parameter name as the sync form, so both fill the same {conversation_id}
            // placeholder.
            localVarRequestOptions.PathParameters.Add("conversation_id", ClientUtils.ParameterToString(conversationId, null));
            // organization_id is a query entry here too, added before any token entry.
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "organization_id", organizationId));
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }

            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.GetAsync<string>("/muse/topic/{conversation_id}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // As in the sync form, only a non-null exception from the factory stops the method.
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("GetTopicMuseTopicConversationIdGet", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary> Get Topic </summary>
        /// <param name="conversationId"></param>
        /// <param name="organizationId"></param><returns>string</returns>
        public string GetTopicV1MuseTopicConversationIdGet(string conversationId, string organizationId)
        {
            // Same as the unversioned topic call, but routed through
            // /v1/muse/topic/{conversation_id} without the Obsolete mark.
            ApiResponse<string> localVarResponse = GetTopicV1MuseTopicConversationIdGetWithHttpInfo(conversationId, organizationId);
            return localVarResponse.Data;
        }

        /// <summary> Get Topic </summary>
        /// <param name="conversationId"></param>
        /// <param name="organizationId"></param><returns>ApiResponse of string</returns>
        public ApiResponse<string> GetTopicV1MuseTopicConversationIdGetWithHttpInfo(string conversationId, string organizationId)
        {
            // verify the required parameter 'conversationId' is set
            if (conversationId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'conversationId' when calling DefaultApi->GetTopicV1MuseTopicConversationIdGet");
            // verify the required parameter 'organizationId' is set
            if (organizationId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'organizationId' when calling DefaultApi->GetTopicV1MuseTopicConversationIdGet");

            // Reached only when both identifiers are non-null. The exception messages here name
            // GetTopicV1MuseTopicConversationIdGet, not the unversioned method.
            RequestOptions localVarRequestOptions = new RequestOptions();

            String[] _contentTypes = new String[]
            {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
                    "application/json"
            };
            var localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Path parameter name conversation_id, matching the placeholder in the /v1 route
            // template below.
            localVarRequestOptions.PathParameters.Add("conversation_id", ClientUtils.ParameterToString(conversationId, null));
            // The organization identifier is sent as the organization_id query entry, as on the
            // unversioned route.
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "organization_id", organizationId));
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }

            // The query copy of the token sits alongside organization_id when a key is configured.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = this.Client.Get<string>("/v1/muse/topic/{conversation_id}", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                // GetTopicV1MuseTopicConversationIdGet is the name the factory receives, distinct
                // from the unversioned topic call.
                Exception _exception = ExceptionFactory("GetTopicV1MuseTopicConversationIdGet", localVarResponse);
                if (_exception != null) throw _exception;
            }

            // Returns the full ApiResponse with a string Data.
            return localVarResponse;
        }

        /// <summary> Get Topic  </summary><param name="conversationId"></param>
        /// <param name="organizationId"></param><returns>Task of string</returns>
        public async System.Threading.Tasks.Task<string> GetTopicV1MuseTopicConversationIdGetAsync(string conversationId, string organizationId, System.Threading.CancellationToken cancellationToken = default)
        {
            // Awaits the /v1 async builder and keeps only Data.
            ApiResponse<string> localVarResponse = await GetTopicV1MuseTopicConversationIdGetWithHttpInfoAsync(conversationId, organizationId, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary> Get Topic  </summary>
        /// <param name="conversationId"></param>
        /// <param name="organizationId"></param><returns>Task of ApiResponse (string)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<string>> GetTopicV1MuseTopicConversationIdGetWithHttpInfoAsync(string conversationId, string organizationId, System.Threading.CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'conversationId' is set
            if (conversationId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'conversationId' when calling DefaultApi->GetTopicV1MuseTopicConversationIdGet");
            // verify the required parameter 'organizationId' is set
            if (organizationId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'organizationId' when calling DefaultApi->GetTopicV1MuseTopicConversationIdGet");

            // Built only after both null checks pass. The steps mirror the sync /v1 topic builder.
            RequestOptions localVarRequestOptions = new RequestOptions();

            String[] _contentTypes = new String[]
            {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
                    "application/json"
            };
            var localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Fills the {conversation_id} placeholder of the /v1 route by name.
            localVarRequestOptions.PathParameters.Add("conversation_id", ClientUtils.ParameterToString(conversationId, null));
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "organization_id", organizationId));
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }

            // Same double placement of the token as the other topic builders.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.GetAsync<string>("/v1/muse/topic/{conversation_id}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                // Same operation name as the sync /v1 topic form.
                Exception _exception = ExceptionFactory("GetTopicV1MuseTopicConversationIdGet", localVarResponse);
                if (_exception != null) throw _exception;
            }

            // Completes with the full ApiResponse after the factory check.
            return localVarResponse;
        }

        /// <summary> Health </summary><returns>Object</returns>
        public object HealthHeadHealthHead()
        {
            // Sends a HEAD request to /health, and the wrapper hands back Data typed as object, so
            // no fixed reply shape is assumed.
            ApiResponse<object> localVarResponse = HealthHeadHealthHeadWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary> Health </summary><returns>ApiResponse of Object(void)</returns>
        public ApiResponse<object> HealthHeadHealthHeadWithHttpInfo()
        {
            // No required parameters, so path remains unchanged

            RequestOptions localVarRequestOptions = new RequestOptions();

            // No body on a HEAD request, so the content type list is empty.
            String[] _contentTypes = new String[]
            {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
                    "application/json"
            };
            var localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            // No access_token step follows. The health requests go out with only these headers,
            // whether or not Configuration holds a key.
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // make the HTTP request
            var localVarResponse = this.Client.Head<object>("/health", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                // HealthHeadHealthHead is the name the factory receives, separate from
                // HealthHealthGet for the GET on the same /health path.
                Exception _exception = ExceptionFactory("HealthHeadHealthHead", localVarResponse);
                if (_exception != null) throw _exception;
            }

            // Returns the ApiResponse from Client.Head, typed with an object payload.
            return localVarResponse;
        }

        /// <summary> Health  </summary><returns>Task of Object</returns>
        public async System.Threading.Tasks.Task<object> HealthHeadHealthHeadAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // Async wrapper over the HEAD builder. It passes the cancellation token and keeps only
            // Data.
            ApiResponse<object> localVarResponse = await HealthHeadHealthHeadWithHttpInfoAsync(cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;
        }

        /// <summary> Health  </summary><returns>Task of ApiResponse (void)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<object>> HealthHeadHealthHeadWithHttpInfoAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // No required parameters, so path remains unchanged

            RequestOptions localVarRequestOptions = new RequestOptions();

            // Mirrors the sync HEAD builder; only the call to AsynchronousClient.HeadAsync
            // differs.
            String[] _contentTypes = new String[]
            {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
                    "application/json"
            };
            var localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.HeadAsync<object>("/health", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                // Same operation name as the sync HEAD form.
                Exception _exception = ExceptionFactory("HealthHeadHealthHead", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary> Health </summary><returns>Object</returns>
        public object HealthHealthGet()
        {
            // Sends a GET to the same /health path that the HEAD methods use and returns only
            // Data.
            ApiResponse<object> localVarResponse = HealthHealthGetWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary> Health </summary><returns>ApiResponse of Object(void)</returns>
        public ApiResponse<object> HealthHealthGetWithHttpInfo()
        {
            // No required parameters, so path remains unchanged

            RequestOptions localVarRequestOptions = new RequestOptions();

            // No body and no token. The request carries just the Content-Type check and an Accept
            // header of application/json.
            String[] _contentTypes = new String[]
            {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
                    "application/json"
            };
            var localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // make the HTTP request
            var localVarResponse = this.Client.Get<object>("/health", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                // HealthHealthGet is the operation name, keeping this GET apart from the HEAD call
                // on /health.
                Exception _exception = ExceptionFactory("HealthHealthGet", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary> Health  </summary><returns>Task of Object</returns>
        public async System.Threading.Tasks.Task<object> HealthHealthGetAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // Awaits the async GET builder with the caller's cancellation token.
            ApiResponse<object> localVarResponse = await HealthHealthGetWithHttpInfoAsync(cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;
        }

        /// <summary> Health  </summary><returns>Task of ApiResponse (void)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<object>> HealthHealthGetWithHttpInfoAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // No required parameters, so path remains unchanged

            RequestOptions localVarRequestOptions = new RequestOptions();

            // Mirrors HealthHealthGetWithHttpInfo; the request goes through
            // AsynchronousClient.GetAsync.
            String[] _contentTypes = new String[]
            {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
                    "application/json"
            };
            var localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.GetAsync<object>("/health", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            if (ExceptionFactory != null)
            {
                // Same operation name as the sync GET form, HealthHealthGet.
                Exception _exception = ExceptionFactory("HealthHealthGet", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary> Healthz </summary><returns>Object</returns>
        public object HealthzHealthzGet()
        {
            // Sends a GET to /healthz, a separate route from /health, and returns only Data.
            ApiResponse<object> localVarResponse = HealthzHealthzGetWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary> Healthz </summary><returns>ApiResponse of Object(void)</returns>
        public ApiResponse<object> HealthzHealthzGetWithHttpInfo()
        {
            // No required parameters, so path remains unchanged

            RequestOptions localVarRequestOptions = new RequestOptions();

            // Like the other health builders, this one adds no path, query or token values.
            String[] _contentTypes = new String[]
            {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
                    "application/json"
            };
            var localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // make the HTTP request
            var localVarResponse = this.Client.Get<object>("/healthz", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                // HealthzHealthzGet is the name the factory sees for the /healthz route.
                Exception _exception = ExceptionFactory("HealthzHealthzGet", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary> Healthz  </summary><returns>Task of Object</returns>
        public async System.Threading.Tasks.Task<object> HealthzHealthzGetAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // Awaits the async /healthz builder and drops everything but Data.
            ApiResponse<object> localVarResponse = await HealthzHealthzGetWithHttpInfoAsync(cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;
        }

        /// <summary> Healthz  </summary><returns>Task of ApiResponse (void)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<object>> HealthzHealthzGetWithHttpInfoAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // No required parameters, so path remains unchanged

            RequestOptions localVarRequestOptions = new RequestOptions();

            // Mirrors the sync /healthz builder through AsynchronousClient.GetAsync.
            String[] _contentTypes = new String[]
            {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
                    "application/json"
            };
            var localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.GetAsync<object>("/healthz", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                // Same operation name as the sync /healthz form.
                Exception _exception = ExceptionFactory("HealthzHealthzGet", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary> Opt </summary>
        /// <param name="optRequest"></param><returns>Object</returns>
        [Obsolete]
        public object OptMuseOptPost(OptRequest optRequest)
        {
            // Forwards optRequest unchanged. The WithHttpInfo form rejects null with an
            // ApiException(400) before any request is built.
            ApiResponse<object> localVarResponse = OptMuseOptPostWithHttpInfo(optRequest);
            return localVarResponse.Data;
        }

        /// <summary> Opt </summary>
        /// <param name="optRequest"></param><returns>ApiResponse of Object(void)</returns>
        [Obsolete]
        public ApiResponse<object> OptMuseOptPostWithHttpInfo(OptRequest optRequest)
        {
            // verify the required parameter 'optRequest' is set
            if (optRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'optRequest' when calling DefaultApi->OptMuseOptPost");

            // Created only once optRequest is known to be non-null.
            RequestOptions localVarRequestOptions = new RequestOptions();

            // Unlike the GET builders, this list holds application/json because this POST carries
            // a body. The selected value becomes the Content-Type header for the serialized
            // optRequest.
            String[] _contentTypes = new String[] {
                    "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
                    "application/json"
            };
            var localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The OptRequest object is placed in Data as is; turning it into the request body is
            // left to the client.
            localVarRequestOptions.Data = optRequest;
            // The token is attached as a header and as a query entry, as in the opt and topic
            // reads, whenever Configuration yields a non-empty value.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }

            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = this.Client.Post<object>("/muse/opt", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                // OptMuseOptPost is the name the factory receives for this POST to /muse/opt, the
                // same path the obsolete GetOptMuseOptGet reads from.
                Exception _exception = ExceptionFactory("OptMuseOptPost", localVarResponse);
                if (_exception != null) throw _exception;
            }

            // Returns the full ApiResponse with an object Data.
            return localVarResponse;
        }

        /// <summary> Opt  </summary>
        /// <param name="optRequest"></param><returns>Task of Object</returns>
        [Obsolete]
        public async System.Threading.Tasks.Task<object> OptMuseOptPostAsync(OptRequest optRequest, System.Threading.CancellationToken cancellationToken = default)
        {
            // Async wrapper for the POST. It awaits OptMuseOptPostWithHttpInfoAsync with the
            // caller's optRequest and cancellation token.
            ApiResponse<object> localVarResponse = await OptMuseOptPostWithHttpInfoAsync(optRequest, cancellationToken).ConfigureAwait(false);
            // Keeps only Data, typed as object, and discards the rest of the ApiResponse after the
            // await.
            return localVarResponse.Data;
        }
    }
}
