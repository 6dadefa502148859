using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using Unity.Behavior.WebApi.Client;
using Unity.Behavior.WebApi.Model;

namespace Unity.Behavior.WebApi.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal partial class DefaultApi : IDefaultApi
    {
        /// <summary>
        /// Delete Conversation Fragment
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId">The id of the conversation to delete.</param>
        /// <param name="fragmentId">The id of the fragment to delete the conversation.</param>
        /// <returns>ApiResponse of ErrorResponse</returns>
        public ApiResponse< ErrorResponse > DeleteConversationFragmentV1MuseConversationConversationIdFragmentFragmentIdDeleteWithHttpInfo(string conversationId, string fragmentId)
        {
            // verify the required parameter 'conversationId' is set
            if (conversationId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'conversationId' when calling DefaultApi->DeleteConversationFragmentV1MuseConversationConversationIdFragmentFragmentIdDelete");
            // verify the required parameter 'fragmentId' is set
            if (fragmentId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'fragmentId' when calling DefaultApi->DeleteConversationFragmentV1MuseConversationConversationIdFragmentFragmentIdDelete");

            // A fresh RequestOptions is built for every call, so headers and parameters from one
            // call never carry over into the next.
            Unity.Behavior.WebApi.Client.RequestOptions localVarRequestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            // This DELETE sends no body, so the list of content types is empty. The Content-Type
            // header is added only if a value is selected from it.
            String[] _contentTypes = new String[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            // The null check keeps a null value out of the header collection when no content type
            // applies.
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // The server's replies, including error bodies, are read as JSON into ErrorResponse.
            String[] _accepts = new String[] {
                    "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Path values replace the {conversation_id} and {fragment_id} placeholders in the
            // route below. The keys must match those placeholder names exactly. An empty string
            // passes the null checks above and is still substituted.
            localVarRequestOptions.PathParameters.Add("conversation_id", Unity.Behavior.WebApi.Client.ClientUtils.ParameterToString(conversationId)); // path parameter
            localVarRequestOptions.PathParameters.Add("fragment_id", Unity.Behavior.WebApi.Client.ClientUtils.ParameterToString(fragmentId)); // path parameter
            // The access token is read through the configuration on every check and add. When it
            // is null or empty, neither the header nor the query parameter is added and the
            // request goes out without credentials. When it is set, the same value is sent twice,
            // once as an "access_token" header and once in the query string.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                // The empty collection format passed here means the token goes out as a single
                // "access_token" query value rather than being split or repeated.
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // authentication (APIKeyHeader) required
            // authentication (APIKeyQuery) required

            // make the HTTP request
            var localVarResponse = this.Client.Delete<ErrorResponse>("/v1/muse/conversation/{conversation_id}/fragment/{fragment_id}", localVarRequestOptions, this.Configuration);

            // The request has already been sent by this point, so a failure raised by
            // ExceptionFactory is reported after the server has acted on the delete. A factory
            // that returns null for a response lets that response through to the caller unchanged.
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("DeleteConversationFragmentV1MuseConversationConversationIdFragmentFragmentIdDelete", localVarResponse);
                // Only a non-null exception is thrown. Otherwise the response, including any error
                // status it carries, is returned as is.
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Delete Conversation Fragment
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId">The id of the conversation to delete.</param>
        /// <param name="fragmentId">The id of the fragment to delete the conversation.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        public async System.Threading.Tasks.Task<ErrorResponse> DeleteConversationFragmentV1MuseConversationConversationIdFragmentFragmentIdDeleteAsync(string conversationId, string fragmentId, CancellationToken cancellationToken = default)
        {
            // ConfigureAwait(false) lets the rest of this method resume off the caller's
            // synchronization context, such as the editor's main thread. Only Data is handed back,
            // so status code and headers are dropped here; callers that need them should use the
            // WithHttpInfoAsync form.
            ApiResponse<ErrorResponse> localVarResponse = await DeleteConversationFragmentV1MuseConversationConversationIdFragmentFragmentIdDeleteWithHttpInfoAsync(conversationId, fragmentId, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }
        /// <summary>
        /// Delete Conversation Fragment
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId">The id of the conversation to delete.</param>
        /// <param name="fragmentId">The id of the fragment to delete the conversation.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> DeleteConversationFragmentV1MuseConversationConversationIdFragmentFragmentIdDeleteWithHttpInfoAsync(string conversationId, string fragmentId, CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'conversationId' is set
            if (conversationId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'conversationId' when calling DefaultApi->DeleteConversationFragmentV1MuseConversationConversationIdFragmentFragmentIdDelete");
            // verify the required parameter 'fragmentId' is set
            if (fragmentId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'fragmentId' when calling DefaultApi->DeleteConversationFragmentV1MuseConversationConversationIdFragmentFragmentIdDelete");

            // The async form repeats the checks and request building of the synchronous form. The
            // two must be kept in step whenever either one changes.
            Unity.Behavior.WebApi.Client.RequestOptions localVarRequestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            String[] _contentTypes = new String[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            String[] _accepts = new String[] {
                "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("conversation_id", Unity.Behavior.WebApi.Client.ClientUtils.ParameterToString(conversationId)); // path parameter
            localVarRequestOptions.PathParameters.Add("fragment_id", Unity.Behavior.WebApi.Client.ClientUtils.ParameterToString(fragmentId)); // path parameter
            // This follows the same rule as the synchronous form: a null or empty token means no
            // header and no query parameter.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // authentication (APIKeyHeader) required
            // authentication (APIKeyQuery) required

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.DeleteAsync<ErrorResponse>("/v1/muse/conversation/{conversation_id}/fragment/{fragment_id}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The cancellation token covers only the HTTP call. This check runs after the awaited
            // response has arrived.
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("DeleteConversationFragmentV1MuseConversationConversationIdFragmentFragmentIdDelete", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Delete Conversation 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId">The id of the conversation to delete.</param>
        /// <returns>ErrorResponse</returns>
        [Obsolete]
        public ErrorResponse DeleteConversationMuseConversationConversationIdDelete(string conversationId)
        {
            // This wrapper returns only Data. Any status code or headers are dropped, and the null
            // check on conversationId happens in the WithHttpInfo method that it calls.
            ApiResponse<ErrorResponse> localVarResponse = DeleteConversationMuseConversationConversationIdDeleteWithHttpInfo(conversationId);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Delete Conversation 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId">The id of the conversation to delete.</param>
        /// <returns>ApiResponse of ErrorResponse</returns>
        [Obsolete]
        public ApiResponse< ErrorResponse > DeleteConversationMuseConversationConversationIdDeleteWithHttpInfo(string conversationId)
        {
            // verify the required parameter 'conversationId' is set
            if (conversationId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'conversationId' when calling DefaultApi->DeleteConversationMuseConversationConversationIdDelete");

            // This is the obsolete route without the "/v1" prefix. Aside from the path and the
            // name passed to ExceptionFactory, it builds the same request as the V1 delete.
            Unity.Behavior.WebApi.Client.RequestOptions localVarRequestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            String[] _contentTypes = new String[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            String[] _accepts = new String[] {
                    "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Only conversation_id is substituted here. The route has no fragment placeholder.
            localVarRequestOptions.PathParameters.Add("conversation_id", Unity.Behavior.WebApi.Client.ClientUtils.ParameterToString(conversationId)); // path parameter
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // authentication (APIKeyHeader) required
            // authentication (APIKeyQuery) required

            // make the HTTP request
            var localVarResponse = this.Client.Delete<ErrorResponse>("/muse/conversation/{conversation_id}", localVarRequestOptions, this.Configuration);

            // Without an ExceptionFactory, an error status from this obsolete route comes back
            // only in the returned response.
            if (ExceptionFactory != null)
            {
                // The name passed to ExceptionFactory is the operation name without "V1", so a
                // factory can tell this obsolete route apart from the V1 one.
                Exception _exception = ExceptionFactory("DeleteConversationMuseConversationConversationIdDelete", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Delete Conversation 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId">The id of the conversation to delete.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        [Obsolete]
        public async System.Threading.Tasks.Task<ErrorResponse> DeleteConversationMuseConversationConversationIdDeleteAsync(string conversationId, CancellationToken cancellationToken = default)
        {
            // This obsolete async form is a thin wrapper. The null check happens in the
            // WithHttpInfoAsync method that it awaits.
            ApiResponse<ErrorResponse> localVarResponse = await DeleteConversationMuseConversationConversationIdDeleteWithHttpInfoAsync(conversationId, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }
        /// <summary>
        /// Delete Conversation 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId">The id of the conversation to delete.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        [Obsolete]
        public async System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> DeleteConversationMuseConversationConversationIdDeleteWithHttpInfoAsync(string conversationId, CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'conversationId' is set
            if (conversationId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'conversationId' when calling DefaultApi->DeleteConversationMuseConversationConversationIdDelete");

            // This is the same request as the synchronous obsolete delete, sent to the route
            // without "/v1".
            Unity.Behavior.WebApi.Client.RequestOptions localVarRequestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            String[] _contentTypes = new String[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            String[] _accepts = new String[] {
                "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("conversation_id", Unity.Behavior.WebApi.Client.ClientUtils.ParameterToString(conversationId)); // path parameter
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // authentication (APIKeyHeader) required
            // authentication (APIKeyQuery) required

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.DeleteAsync<ErrorResponse>("/muse/conversation/{conversation_id}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The obsolete async route uses the same operation name as its synchronous form, so a
            // factory handles both alike.
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("DeleteConversationMuseConversationConversationIdDelete", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Delete Conversation V1
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId">The id of the conversation to delete.</param>
        /// <returns>ErrorResponse</returns>
        public ErrorResponse DeleteConversationV1MuseConversationConversationIdDelete(string conversationId)
        {
            // This is the current V1 counterpart of the obsolete delete above. It returns only
            // Data.
            ApiResponse<ErrorResponse> localVarResponse = DeleteConversationV1MuseConversationConversationIdDeleteWithHttpInfo(conversationId);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Delete Conversation V1
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId">The id of the conversation to delete.</param>
        /// <returns>ApiResponse of ErrorResponse</returns>
        public ApiResponse< ErrorResponse > DeleteConversationV1MuseConversationConversationIdDeleteWithHttpInfo(string conversationId)
        {
            // verify the required parameter 'conversationId' is set
            if (conversationId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'conversationId' when calling DefaultApi->DeleteConversationV1MuseConversationConversationIdDelete");

            Unity.Behavior.WebApi.Client.RequestOptions localVarRequestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            String[] _contentTypes = new String[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            String[] _accepts = new String[] {
                    "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // This call goes to "/v1/muse/conversation/{conversation_id}". The placeholder key has
            // to stay "conversation_id".
            localVarRequestOptions.PathParameters.Add("conversation_id", Unity.Behavior.WebApi.Client.ClientUtils.ParameterToString(conversationId)); // path parameter
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // authentication (APIKeyHeader) required
            // authentication (APIKeyQuery) required

            // make the HTTP request
            var localVarResponse = this.Client.Delete<ErrorResponse>("/v1/muse/conversation/{conversation_id}", localVarRequestOptions, this.Configuration);

            // The V1 operation name is passed here, which lets a factory treat it separately from
            // the obsolete route.
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("DeleteConversationV1MuseConversationConversationIdDelete", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Delete Conversation V1
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId">The id of the conversation to delete.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        public async System.Threading.Tasks.Task<ErrorResponse> DeleteConversationV1MuseConversationConversationIdDeleteAsync(string conversationId, CancellationToken cancellationToken = default)
        {
            // This returns only Data after awaiting the WithHttpInfoAsync form, which does the
            // null check.
            ApiResponse<ErrorResponse> localVarResponse = await DeleteConversationV1MuseConversationConversationIdDeleteWithHttpInfoAsync(conversationId, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }
        /// <summary>
        /// Delete Conversation V1
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId">The id of the conversation to delete.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> DeleteConversationV1MuseConversationConversationIdDeleteWithHttpInfoAsync(string conversationId, CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'conversationId' is set
            if (conversationId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'conversationId' when calling DefaultApi->DeleteConversationV1MuseConversationConversationIdDelete");

            Unity.Behavior.WebApi.Client.RequestOptions localVarRequestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            String[] _contentTypes = new String[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            String[] _accepts = new String[] {
                "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("conversation_id", Unity.Behavior.WebApi.Client.ClientUtils.ParameterToString(conversationId)); // path parameter
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // authentication (APIKeyHeader) required
            // authentication (APIKeyQuery) required

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.DeleteAsync<ErrorResponse>("/v1/muse/conversation/{conversation_id}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("DeleteConversationV1MuseConversationConversationIdDelete", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Delete Conversations By Tags 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tags"> (optional)</param>
        /// <returns>ErrorResponse</returns>
        [Obsolete]
        public ErrorResponse DeleteConversationsByTagsMuseConversationsByTagsDelete(List<string> tags = default(List<string>))
        {
            // tags may be null here. Nothing is validated in this wrapper.
            ApiResponse<ErrorResponse> localVarResponse = DeleteConversationsByTagsMuseConversationsByTagsDeleteWithHttpInfo(tags);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Delete Conversations By Tags 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tags"> (optional)</param>
        /// <returns>ApiResponse of ErrorResponse</returns>
        [Obsolete]
        public ApiResponse< ErrorResponse > DeleteConversationsByTagsMuseConversationsByTagsDeleteWithHttpInfo(List<string> tags = default(List<string>))
        {
            // There is no required-parameter check because tags is optional. A null list still
            // sends the request.
            Unity.Behavior.WebApi.Client.RequestOptions localVarRequestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            String[] _contentTypes = new String[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            String[] _accepts = new String[] {
                    "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // When tags is null, no "tags" query parameter is added at all. An empty list, by
            // contrast, is passed on to ParameterToMultiMap.
            if (tags != null)
            {
                // The "multi" format puts each tag in the query string as its own repeated "tags"
                // key. For example, ["a","b"] becomes tags=a&tags=b, not a single joined value.
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("multi", "tags", tags));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            // On this route, the token query value is added after the tags values in the same
            // query collection.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // authentication (APIKeyHeader) required
            // authentication (APIKeyQuery) required

            // make the HTTP request
            var localVarResponse = this.Client.Delete<ErrorResponse>("/muse/conversations/by-tags", localVarRequestOptions, this.Configuration);

            // The operation name lets the factory decide per operation which responses become
            // exceptions.
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("DeleteConversationsByTagsMuseConversationsByTagsDelete", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Delete Conversations By Tags 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tags"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        [Obsolete]
        public async System.Threading.Tasks.Task<ErrorResponse> DeleteConversationsByTagsMuseConversationsByTagsDeleteAsync(List<string> tags = default(List<string>), CancellationToken cancellationToken = default)
        {
            ApiResponse<ErrorResponse> localVarResponse = await DeleteConversationsByTagsMuseConversationsByTagsDeleteWithHttpInfoAsync(tags, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }
        /// <summary>
        /// Delete Conversations By Tags 
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tags"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        [Obsolete]
        public async System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> DeleteConversationsByTagsMuseConversationsByTagsDeleteWithHttpInfoAsync(List<string> tags = default(List<string>), CancellationToken cancellationToken = default)
        {
            // This async obsolete form builds the same request as the synchronous one, including
            // the rule for a null tags list.
            Unity.Behavior.WebApi.Client.RequestOptions localVarRequestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            String[] _contentTypes = new String[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            String[] _accepts = new String[] {
                "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // This follows the same rule as the synchronous form: a null tags list leaves the tags
            // parameter out entirely.
            if (tags != null)
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("multi", "tags", tags));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // authentication (APIKeyHeader) required
            // authentication (APIKeyQuery) required

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.DeleteAsync<ErrorResponse>("/muse/conversations/by-tags", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("DeleteConversationsByTagsMuseConversationsByTagsDelete", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Delete Conversations By Tags V1
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tags"> (optional)</param>
        /// <returns>ErrorResponse</returns>
        public ErrorResponse DeleteConversationsByTagsV1MuseConversationsByTagsDelete(List<string> tags = default(List<string>))
        {
            // This is the V1 delete-by-tags. It returns only Data.
            ApiResponse<ErrorResponse> localVarResponse = DeleteConversationsByTagsV1MuseConversationsByTagsDeleteWithHttpInfo(tags);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Delete Conversations By Tags V1
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tags"> (optional)</param>
        /// <returns>ApiResponse of ErrorResponse</returns>
        public ApiResponse< ErrorResponse > DeleteConversationsByTagsV1MuseConversationsByTagsDeleteWithHttpInfo(List<string> tags = default(List<string>))
        {
            // This has the same rules as the obsolete delete-by-tags, but the request goes to the
            // "/v1" route.
            Unity.Behavior.WebApi.Client.RequestOptions localVarRequestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            String[] _contentTypes = new String[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            String[] _accepts = new String[] {
                    "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // A null tags list means no tags parameter. Each tag in a non-null list becomes its
            // own "tags" query value.
            if (tags != null)
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("multi", "tags", tags));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // authentication (APIKeyHeader) required
            // authentication (APIKeyQuery) required

            // make the HTTP request
            var localVarResponse = this.Client.Delete<ErrorResponse>("/v1/muse/conversations/by-tags", localVarRequestOptions, this.Configuration);

            // Any server error is visible only through this factory or through the returned
            // response.
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("DeleteConversationsByTagsV1MuseConversationsByTagsDelete", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Delete Conversations By Tags V1
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tags"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        public async System.Threading.Tasks.Task<ErrorResponse> DeleteConversationsByTagsV1MuseConversationsByTagsDeleteAsync(List<string> tags = default(List<string>), CancellationToken cancellationToken = default)
        {
            // This returns only Data from the awaited WithHttpInfoAsync call.
            ApiResponse<ErrorResponse> localVarResponse = await DeleteConversationsByTagsV1MuseConversationsByTagsDeleteWithHttpInfoAsync(tags, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }
        /// <summary>
        /// Delete Conversations By Tags V1
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tags"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> DeleteConversationsByTagsV1MuseConversationsByTagsDeleteWithHttpInfoAsync(List<string> tags = default(List<string>), CancellationToken cancellationToken = default)
        {
            // This is the async V1 delete-by-tags. Its request building matches the synchronous V1
            // form.
            Unity.Behavior.WebApi.Client.RequestOptions localVarRequestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            String[] _contentTypes = new String[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            String[] _accepts = new String[] {
                "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // This follows the same rule: tags is sent only when the list is non-null.
            if (tags != null)
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("multi", "tags", tags));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // authentication (APIKeyHeader) required
            // authentication (APIKeyQuery) required

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.DeleteAsync<ErrorResponse>("/v1/muse/conversations/by-tags", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // This check runs after the awaited DELETE has completed.
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("DeleteConversationsByTagsV1MuseConversationsByTagsDelete", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ErrorResponse</returns>
        [Obsolete]
        public ErrorResponse FeedbackMuseFeedbackPost(Feedback feedback)
        {
            // feedback is checked for null in the WithHttpInfo method, not here. This wrapper
            // returns only Data.
            ApiResponse<ErrorResponse> localVarResponse = FeedbackMuseFeedbackPostWithHttpInfo(feedback);
            return localVarResponse.Data;
        }

        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of ErrorResponse</returns>
        [Obsolete]
        public ApiResponse< ErrorResponse > FeedbackMuseFeedbackPostWithHttpInfo(Feedback feedback)
        {
            // verify the required parameter 'feedback' is set
            if (feedback == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'feedback' when calling DefaultApi->FeedbackMuseFeedbackPost");

            // This is the only operation here that sends a body, so it is the only one whose
            // content-type list is non-empty.
            Unity.Behavior.WebApi.Client.RequestOptions localVarRequestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            // The body is declared as JSON, and the Content-Type header below is selected from
            // this list.
            String[] _contentTypes = new String[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            String[] _accepts = new String[] {
                    "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The Feedback object is set as the request body. Serializing it is left to the client
            // that sends the request.
            localVarRequestOptions.Data = feedback;
            // The access token still goes in both the header and the query string, alongside the
            // body.
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            }
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
            {
                localVarRequestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));
            }

            // authentication (APIKeyHeader) required
            // authentication (APIKeyQuery) required

            // make the HTTP request
            var localVarResponse = this.Client.Post<ErrorResponse>("/muse/feedback", localVarRequestOptions, this.Configuration);

            // The POST has already reached the server when this runs. A null result from the
            // factory lets the response through unchanged.
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("FeedbackMuseFeedbackPost", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        [Obsolete]
        public async System.Threading.Tasks.Task<ErrorResponse> FeedbackMuseFeedbackPostAsync(Feedback feedback, CancellationToken cancellationToken = default)
        {
            // The synchronous WithHttpInfo method checks feedback for null. This async wrapper
            // awaits the async counterpart, and the cancellation token is forwarded to it.
            ApiResponse<ErrorResponse> localVarResponse = await FeedbackMuseFeedbackPostWithHttpInfoAsync(feedback, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;
        }
    }
}
