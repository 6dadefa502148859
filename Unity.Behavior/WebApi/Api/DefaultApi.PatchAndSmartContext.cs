/*
 * Sends three web requests: a PATCH to one conversation by its id, and a POST of a smart-context
 * request to either "/smart-context" (marked obsolete) or "/v1/smart-context". Each request has a
 * thin method that returns only the response body, which calls a WithHttpInfo method that returns
 * the full ApiResponse. The WithHttpInfo method builds a fresh RequestOptions: it checks required
 * arguments, sets JSON headers, fills path and body, and copies the configured access_token. It
 * then sends through the synchronous Client or the awaited AsynchronousClient and passes the
 * result to the optional ExceptionFactory. Configuration, Client, AsynchronousClient and
 * ExceptionFactory are shared members of this partial class.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Unity.Behavior.WebApi.Client;
using Unity.Behavior.WebApi.Model;

namespace Unity.Behavior.WebApi.Api
{
    internal partial class DefaultApi : IDefaultApi
    {
        /// <inheritdoc />
        public async System.Threading.Tasks.Task<ErrorResponse> PatchConversationV1MuseConversationConversationIdPatchAsync(string conversationId, ConversationPatchRequest conversationPatchRequest, System.Threading.CancellationToken cancellationToken = default)
        {
            // ConfigureAwait(false) lets the rest of the method run without returning to the
            // caller's synchronization context, such as Unity's main thread.
            ApiResponse<ErrorResponse> localVarResponse = await PatchConversationV1MuseConversationConversationIdPatchWithHttpInfoAsync(conversationId, conversationPatchRequest, cancellationToken).ConfigureAwait(false);
            // The status code and headers are dropped here. Callers that need them must call the
            // WithHttpInfo overload.
            return localVarResponse.Data;
        }

        /// <inheritdoc />
        public async System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> PatchConversationV1MuseConversationConversationIdPatchWithHttpInfoAsync(string conversationId, ConversationPatchRequest conversationPatchRequest, System.Threading.CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'conversationId' is set
            if (conversationId == null)
                throw new ApiException(400, "Missing required parameter 'conversationId' when calling DefaultApi->PatchConversationV1MuseConversationConversationIdPatch");
            // verify the required parameter 'conversationPatchRequest' is set
            if (conversationPatchRequest == null)
                throw new ApiException(400, "Missing required parameter 'conversationPatchRequest' when calling DefaultApi->PatchConversationV1MuseConversationConversationIdPatch");

            // A new RequestOptions is built for each call, so headers, path values, query values
            // and body never leak between requests.
            RequestOptions localVarRequestOptions = new RequestOptions();

            // JSON is the only body type offered for this PATCH.
            string[] localVarHttpContentTypes = new string[] {
                    "application/json",
                };
            // When SelectHeaderContentType returns null, the null check means no Content-Type
            // header is sent at all.
            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // JSON is the only response type requested.
            string[] localVarHttpHeaderAccepts = new string[] {
                    "application/json"
                };
            // As with Content-Type, a null selection means no Accept header is added.
            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The key "conversation_id" matches the {conversation_id} placeholder in the route
            // passed to PatchAsync below. ParameterToString turns the id into text for that slot.
            localVarRequestOptions.PathParameters.Add("conversation_id", ClientUtils.ParameterToString(conversationId));
            // The patch object becomes the request body. The null check above ensures a body is
            // always present.
            localVarRequestOptions.Data = conversationPatchRequest;

            // Copy authentication parameters from RequestOptions
            if (!String.IsNullOrEmpty(Configuration.GetApiKeyWithPrefix("access_token")))
            {
                // The key is fetched with any configured prefix and sent as an access_token
                // header. The guard skips it when the key is null or empty.
                localVarRequestOptions.HeaderParameters.Add("access_token", Configuration.GetApiKeyWithPrefix("access_token"));
            }
            // The same key is added a second time as an access_token query parameter. When a key
            // is configured, it therefore travels in both the header and the URL.
            if (!String.IsNullOrEmpty(Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "access_token", Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.PatchAsync<ErrorResponse>("/v1/muse/conversation/{conversation_id}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // ExceptionFactory is an optional hook. Without it, this method returns the response
            // whatever its status, because nothing here inspects the status code.
            if (ExceptionFactory != null)
            {
                // The operation name tells the factory which call produced the response. A null
                // result means the response is accepted.
                Exception exception = ExceptionFactory("PatchConversationV1MuseConversationConversationIdPatch", localVarResponse);
                if (exception != null) throw exception;
            }

            // The caller receives the full ApiResponse, including Data, so it can inspect status
            // and headers itself.
            return localVarResponse;
        }

        /// <inheritdoc />
        [Obsolete]
        public Unity.Behavior.WebApi.Model.SmartContextResponse SmartContextSmartContextPost(Unity.Behavior.WebApi.Model.SmartContextRequest smartContextRequest)
        {
            // This obsolete synchronous call targets "/smart-context". Like the other thin
            // methods, it returns only Data.
            ApiResponse<Unity.Behavior.WebApi.Model.SmartContextResponse> localVarResponse = SmartContextSmartContextPostWithHttpInfo(smartContextRequest);
            return localVarResponse.Data;
        }

        /// <inheritdoc />
        [Obsolete]
        public ApiResponse<Unity.Behavior.WebApi.Model.SmartContextResponse> SmartContextSmartContextPostWithHttpInfo(Unity.Behavior.WebApi.Model.SmartContextRequest smartContextRequest)
        {
            // verify the required parameter 'smartContextRequest' is set
            if (smartContextRequest == null)
                throw new ApiException(400, "Missing required parameter 'smartContextRequest' when calling DefaultApi->SmartContextSmartContextPost");

            // These options are assembled in the same order as the PATCH above, but with no path
            // parameters, because the "/smart-context" route has no placeholders.
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] localVarHttpContentTypes = new string[] {
                    "application/json"
                };
            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] localVarHttpHeaderAccepts = new string[] {
                    "application/json"
                };
            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The smart-context request is the entire body, and the null check guarantees one is
            // sent.
            localVarRequestOptions.Data = smartContextRequest;
        
            // Copy authentication parameters from RequestOptions
            if (!String.IsNullOrEmpty(Configuration.GetApiKeyWithPrefix("access_token")))
            {
                // The header and query copies of access_token follow the same rule as the PATCH:
                // both are added, or neither is, depending on whether the key is empty.
                localVarRequestOptions.HeaderParameters.Add("access_token", Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "access_token", Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = this.Client.Post<Unity.Behavior.WebApi.Model.SmartContextResponse>("/smart-context", localVarRequestOptions, this.Configuration);

            // Client.Post above is synchronous, so this overload blocks the calling thread until
            // the response arrives, and no cancellation token can stop it.
            if (ExceptionFactory != null)
            {
                // The name "SmartContextSmartContextPost" lets a factory tell this legacy route
                // apart from the "/v1" variant, which passes "SmartContextV1SmartContextPost".
                Exception exception = ExceptionFactory("SmartContextSmartContextPost", localVarResponse);
                if (exception != null) throw exception;
            }

            // Without a factory, or when the factory returns null, the raw response is returned
            // unchanged.
            return localVarResponse;
        }

        /// <inheritdoc />
        [Obsolete]
        public async System.Threading.Tasks.Task<Unity.Behavior.WebApi.Model.SmartContextResponse> SmartContextSmartContextPostAsync(Unity.Behavior.WebApi.Model.SmartContextRequest smartContextRequest, System.Threading.CancellationToken cancellationToken = default)
        {
            // This is the awaitable form of the legacy call. The cancellation token is passed
            // through so the HTTP request itself can be cancelled.
            ApiResponse<Unity.Behavior.WebApi.Model.SmartContextResponse> localVarResponse = await SmartContextSmartContextPostWithHttpInfoAsync(smartContextRequest, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;
        }

        /// <inheritdoc />
        [Obsolete]
        public async System.Threading.Tasks.Task<ApiResponse<Unity.Behavior.WebApi.Model.SmartContextResponse>> SmartContextSmartContextPostWithHttpInfoAsync(Unity.Behavior.WebApi.Model.SmartContextRequest smartContextRequest, System.Threading.CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'smartContextRequest' is set
            if (smartContextRequest == null)
                throw new ApiException(400, "Missing required parameter 'smartContextRequest' when calling DefaultApi->SmartContextSmartContextPost");

            // The request is built the same way as in the synchronous overload. Only the sending
            // step differs.
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] localVarHttpContentTypes = new string[] {
                    "application/json"
                };
            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] localVarHttpHeaderAccepts = new string[] {
                    "application/json"
                };
            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The body is the caller's request object as given.
            localVarRequestOptions.Data = smartContextRequest;

            // Copy authentication parameters from RequestOptions
            if (!String.IsNullOrEmpty(Configuration.GetApiKeyWithPrefix("access_token")))
            {
                // The access_token is copied into both the header and the query here too, which
                // keeps the synchronous and asynchronous overloads sending identical requests.
                localVarRequestOptions.HeaderParameters.Add("access_token", Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "access_token", Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.PostAsync<Unity.Behavior.WebApi.Model.SmartContextResponse>("/smart-context", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // Errors are checked only after the awaited send completes. A cancelled or failed send
            // throws before this point.
            if (ExceptionFactory != null)
            {
                // This uses the same operation name as the synchronous legacy overload, so one
                // factory rule covers both.
                Exception exception = ExceptionFactory("SmartContextSmartContextPost", localVarResponse);
                if (exception != null) throw exception;
            }

            // The full response is returned to the thin async wrapper, which keeps only Data.
            return localVarResponse;
        }

        /// <inheritdoc />
        public Unity.Behavior.WebApi.Model.SmartContextResponse SmartContextV1SmartContextPost(Unity.Behavior.WebApi.Model.SmartContextRequest smartContextRequest)
        {
            // This synchronous call targets "/v1/smart-context" and is not marked obsolete. Its
            // argument and return types match the legacy route.
            ApiResponse<Unity.Behavior.WebApi.Model.SmartContextResponse> localVarResponse = SmartContextV1SmartContextPostWithHttpInfo(smartContextRequest);
            return localVarResponse.Data;
        }

        /// <inheritdoc />
        public ApiResponse<Unity.Behavior.WebApi.Model.SmartContextResponse> SmartContextV1SmartContextPostWithHttpInfo(Unity.Behavior.WebApi.Model.SmartContextRequest smartContextRequest)
        {
            // verify the required parameter 'smartContextRequest' is set
            if (smartContextRequest == null)
                throw new ApiException(400, "Missing required parameter 'smartContextRequest' when calling DefaultApi->SmartContextV1SmartContextPost");

            // The options are built exactly as for the legacy route. Only the route string and the
            // operation name differ.
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] localVarHttpContentTypes = new string[] {
                    "application/json"
                };
            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] localVarHttpHeaderAccepts = new string[] {
                    "application/json"
                };
            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The same SmartContextRequest type is sent as the body, so a caller can switch routes
            // without changing its data.
            localVarRequestOptions.Data = smartContextRequest;
        
            // Copy authentication parameters from RequestOptions
            if (!String.IsNullOrEmpty(Configuration.GetApiKeyWithPrefix("access_token")))
            {
                // When a key is set, the header copy of access_token is added here.
                localVarRequestOptions.HeaderParameters.Add("access_token", Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(Configuration.GetApiKeyWithPrefix("access_token")))
            {
                // When a key is set, the query copy of access_token is added here, so the "/v1"
                // route also receives the key twice.
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "access_token", Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = this.Client.Post<Unity.Behavior.WebApi.Model.SmartContextResponse>("/v1/smart-context", localVarRequestOptions, this.Configuration);

            // Client.Post is blocking here as well. The factory check runs only after the server
            // has answered.
            if (ExceptionFactory != null)
            {
                // "SmartContextV1SmartContextPost" identifies the "/v1" route to the factory.
                Exception exception = ExceptionFactory("SmartContextV1SmartContextPost", localVarResponse);
                if (exception != null) throw exception;
            }

            // The response is returned unchanged unless the factory produced an exception.
            return localVarResponse;
        }

        /// <inheritdoc />
        public async System.Threading.Tasks.Task<Unity.Behavior.WebApi.Model.SmartContextResponse> SmartContextV1SmartContextPostAsync(Unity.Behavior.WebApi.Model.SmartContextRequest smartContextRequest, System.Threading.CancellationToken cancellationToken = default)
        {
            // The awaited "/v1" call. It keeps only Data and resumes without the captured context.
            ApiResponse<Unity.Behavior.WebApi.Model.SmartContextResponse> localVarResponse = await SmartContextV1SmartContextPostWithHttpInfoAsync(smartContextRequest, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;
        }

        /// <inheritdoc />
        public async System.Threading.Tasks.Task<ApiResponse<Unity.Behavior.WebApi.Model.SmartContextResponse>> SmartContextV1SmartContextPostWithHttpInfoAsync(Unity.Behavior.WebApi.Model.SmartContextRequest smartContextRequest, System.Threading.CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'smartContextRequest' is set
            if (smartContextRequest == null)
                throw new ApiException(400, "Missing required parameter 'smartContextRequest' when calling DefaultApi->SmartContextV1SmartContextPost");

            // The same per-call RequestOptions pattern is used, with no path parameters.
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] localVarHttpContentTypes = new string[] {
                    "application/json"
                };
            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] localVarHttpHeaderAccepts = new string[] {
                    "application/json"
                };
            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The caller's request object is the body.
            localVarRequestOptions.Data = smartContextRequest;

            // Copy authentication parameters from RequestOptions
            if (!String.IsNullOrEmpty(Configuration.GetApiKeyWithPrefix("access_token")))
            {
                // When a key is set, the header copy of the access_token is added here.
                localVarRequestOptions.HeaderParameters.Add("access_token", Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(Configuration.GetApiKeyWithPrefix("access_token")))
            {
                // When a key is set, the query copy of the access_token is added here.
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "access_token", Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.PostAsync<Unity.Behavior.WebApi.Model.SmartContextResponse>("/v1/smart-context", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The status is not checked here. Any failure becomes an exception only through
            // ExceptionFactory.
            if (ExceptionFactory != null)
            {
                // This uses the same operation name as the synchronous "/v1" overload.
                Exception exception = ExceptionFactory("SmartContextV1SmartContextPost", localVarResponse);
                if (exception != null) throw exception;
            }

            // The full ApiResponse is returned to SmartContextV1SmartContextPostAsync, which keeps
            // only Data.
            return localVarResponse;
        }

    }
}
