using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unity.Behavior.WebApi.Model;
using Unity.Behavior.WebApi.Client;

namespace Unity.Behavior.WebApi.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal partial class DefaultApi : IDisposable, IDefaultApi, IDefaultApiSync, IApiAccessor, IDefaultApiAsync
    {
        /// <summary>
        /// Stream message and status back for single conversation turn. The response stream can contain the following items: ChatResponseChunk: Adds a new type of content and/or output to be emitted to the conversation output ChatResponseMessage: The full response message received. This is not final and additinoal answers may be provided.  ChatResponseUpdate: Update to previous outputs. This can apply to a related item (such as status messages), or an update to a current chart that's being emitted.) Operation  to stream back new conversatoin content status update, and message incrementally.  Default response from multiplexor if provider has not overriden
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="chatRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<Unity.Behavior.WebApi.Client.ApiResponse<object>> ChatV1MuseChatPostWithHttpInfoAsync(ChatRequest chatRequest, System.Threading.CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'chatRequest' is set
            if (chatRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'chatRequest' when calling DefaultApi->ChatV1MuseChatPost");

            // One request's headers, query, path parameters and body all collect in this options
            // object, which the client reads when it sends the call. Each call builds a fresh one,
            // so nothing leaks between requests.
            Unity.Behavior.WebApi.Client.RequestOptions requestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            // Only JSON is listed as a request body type. SelectHeaderContentType picks from this
            // list, and the result is added below only when it is not null.
            string[] _contentTypes = new string[] {
                "application/json"
            };

            string[] _accepts = new string[] {
                "application/json"
            };
            // The Content-Type header is set only when a type is selected. When no type comes
            // back, the request carries no Content-Type header at all.
            string _contentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                requestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string _accept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                requestOptions.HeaderParameters.Add("Accept", _accept);

            // The request object becomes the body as is. The null check above guarantees that a
            // body is always present.
            requestOptions.Data = chatRequest;
            // authentication (APIKeyHeaderAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            // authentication (APIKeyParamAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));


            // make the HTTP request
            var response = await this.AsynchronousClient.PostAsync<object>("/v1/muse/chat", requestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // When no ExceptionFactory is set, error responses are returned to the caller as
            // ordinary ApiResponse values, and the caller must then check the status itself.
            if (ExceptionFactory != null)
            {
                // The operation name passed here has no V1 infix, even though the path is
                // /v1/muse/chat. A factory that branches on the name will see this call as
                // ChatV1MuseChatPost.
                Exception exception = ExceptionFactory("ChatV1MuseChatPost", response);
                // A null result from the factory means the response is accepted and returned
                // unchanged.
                if (exception != null) throw exception;
            }

            // The response is typed as object. The body is deserialised without a concrete model,
            // so callers must interpret the streamed chat items themselves.
            return response;
        }



        /// <summary>
        /// Stream message and status back for single conversation turn. The response stream can contain the following items: ChatResponseChunk: Adds a new type of content and/or output to be emitted to the conversation output ChatResponseMessage: The full response message received. This is not final and additinoal answers may be provided.  ChatResponseUpdate: Update to previous outputs. This can apply to a related item (such as status messages), or an update to a current chart that's being emitted.) (deprecated)
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="lLMCompletionRequest"></param>
        /// <returns>object</returns>
        [Obsolete]
        public object CompletionMuseCompletionPost(LLMCompletionRequest lLMCompletionRequest)
        {
            // The deprecated blocking wrapper drops the status code and headers and keeps only
            // Data. Any exception from the WithHttpInfo call passes straight through.
            Unity.Behavior.WebApi.Client.ApiResponse<object> localVarResponse = CompletionMuseCompletionPostWithHttpInfo(lLMCompletionRequest);
            // Data can be null when the response has no body. It is returned here without any
            // check.
            return localVarResponse.Data;
        }

        /// <summary>
        /// Stream message and status back for single conversation turn. The response stream can contain the following items: ChatResponseChunk: Adds a new type of content and/or output to be emitted to the conversation output ChatResponseMessage: The full response message received. This is not final and additinoal answers may be provided.  ChatResponseUpdate: Update to previous outputs. This can apply to a related item (such as status messages), or an update to a current chart that's being emitted.) (deprecated)
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="lLMCompletionRequest"></param>
        /// <returns>ApiResponse of object</returns>
        [Obsolete]
        public Unity.Behavior.WebApi.Client.ApiResponse<object> CompletionMuseCompletionPostWithHttpInfo(LLMCompletionRequest lLMCompletionRequest)
        {
            // verify the required parameter 'lLMCompletionRequest' is set
            if (lLMCompletionRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'lLMCompletionRequest' when calling DefaultApi->CompletionMuseCompletionPost");

            // This sync variant sends to /muse/completion, the path without the version prefix.
            // The V1 methods use /v1/muse/completion, and the two must stay separate because the
            // server may treat them differently.
            Unity.Behavior.WebApi.Client.RequestOptions requestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            string[] _accepts = new string[] {
                "application/json"
            };

            // The sync methods use var where the async ones use explicitly typed strings. Header
            // selection behaves the same way in both.
            var contentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (contentType != null)
                requestOptions.HeaderParameters.Add("Content-Type", contentType);

            var accept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (accept != null)
                requestOptions.HeaderParameters.Add("Accept", accept);

            // The completion request goes as the JSON body. A null request never reaches this line
            // because of the 400 ApiException thrown above.
            requestOptions.Data = lLMCompletionRequest;

            // authentication (APIKeyHeaderAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            // authentication (APIKeyParamAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));



            // make the HTTP request
            var response = this.Client.Post<object>("/muse/completion", requestOptions, this.Configuration);

            // Name, path and factory call are kept in step with the async twin, so that both forms
            // report errors the same way.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("CompletionMuseCompletionPost", response);
                if (exception != null) throw exception;
            }

            return response;
        }

        /// <summary>
        /// Stream message and status back for single conversation turn. The response stream can contain the following items: ChatResponseChunk: Adds a new type of content and/or output to be emitted to the conversation output ChatResponseMessage: The full response message received. This is not final and additinoal answers may be provided.  ChatResponseUpdate: Update to previous outputs. This can apply to a related item (such as status messages), or an update to a current chart that's being emitted.) (deprecated)
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="lLMCompletionRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of object</returns>
        [Obsolete]
        public async System.Threading.Tasks.Task<object> CompletionMuseCompletionPostAsync(LLMCompletionRequest lLMCompletionRequest, System.Threading.CancellationToken cancellationToken = default)
        {
            // ConfigureAwait(false) stops the continuation from resuming on Unity's main-thread
            // context. Callers that then touch Unity objects must marshal back to the main thread
            // themselves.
            Unity.Behavior.WebApi.Client.ApiResponse<object> localVarResponse = await CompletionMuseCompletionPostWithHttpInfoAsync(lLMCompletionRequest, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Stream message and status back for single conversation turn. The response stream can contain the following items: ChatResponseChunk: Adds a new type of content and/or output to be emitted to the conversation output ChatResponseMessage: The full response message received. This is not final and additinoal answers may be provided.  ChatResponseUpdate: Update to previous outputs. This can apply to a related item (such as status messages), or an update to a current chart that's being emitted.) (deprecated)
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="lLMCompletionRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (object)</returns>
        [Obsolete]
        public async System.Threading.Tasks.Task<Unity.Behavior.WebApi.Client.ApiResponse<object>> CompletionMuseCompletionPostWithHttpInfoAsync(LLMCompletionRequest lLMCompletionRequest, System.Threading.CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'lLMCompletionRequest' is set
            if (lLMCompletionRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'lLMCompletionRequest' when calling DefaultApi->CompletionMuseCompletionPost");

            // This has the same layout as the sync completion method. Any change to headers or
            // auth must be made in both forms, or the two forms will diverge.
            Unity.Behavior.WebApi.Client.RequestOptions requestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            string[] _accepts = new string[] {
                "application/json"
            };
            string _contentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                requestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string _accept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                requestOptions.HeaderParameters.Add("Accept", _accept);

            // The body is assigned after the headers. The order does not matter to the request,
            // because every part is read only when the request is sent.
            requestOptions.Data = lLMCompletionRequest;
            // authentication (APIKeyHeaderAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            // authentication (APIKeyParamAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));


            // make the HTTP request
            var response = await this.AsynchronousClient.PostAsync<object>("/muse/completion", requestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The factory is read once per call. If it is replaced at runtime, only calls that
            // reach this line afterwards will see the new factory.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("CompletionMuseCompletionPost", response);
                if (exception != null) throw exception;
            }

            return response;
        }



        /// <summary>
        /// Stream message and status back for single conversation turn. The response stream can contain the following items: ChatResponseChunk: Adds a new type of content and/or output to be emitted to the conversation output ChatResponseMessage: The full response message received. This is not final and additinoal answers may be provided.  ChatResponseUpdate: Update to previous outputs. This can apply to a related item (such as status messages), or an update to a current chart that's being emitted.)
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="lLMCompletionRequest"></param>
        /// <returns>object</returns>
        public object CompletionV1MuseCompletionPost(LLMCompletionRequest lLMCompletionRequest)
        {
            // This is the non-deprecated blocking completion. It returns only the body object and
            // discards the transport details.
            Unity.Behavior.WebApi.Client.ApiResponse<object> localVarResponse = CompletionV1MuseCompletionPostWithHttpInfo(lLMCompletionRequest);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Stream message and status back for single conversation turn. The response stream can contain the following items: ChatResponseChunk: Adds a new type of content and/or output to be emitted to the conversation output ChatResponseMessage: The full response message received. This is not final and additinoal answers may be provided.  ChatResponseUpdate: Update to previous outputs. This can apply to a related item (such as status messages), or an update to a current chart that's being emitted.)
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="lLMCompletionRequest"></param>
        /// <returns>ApiResponse of object</returns>
        public Unity.Behavior.WebApi.Client.ApiResponse<object> CompletionV1MuseCompletionPostWithHttpInfo(LLMCompletionRequest lLMCompletionRequest)
        {
            // verify the required parameter 'lLMCompletionRequest' is set
            if (lLMCompletionRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'lLMCompletionRequest' when calling DefaultApi->CompletionV1MuseCompletionPost");

            // This is the V1 completion request. Apart from the path and the operation name given
            // to the factory, it is built exactly like the deprecated one.
            Unity.Behavior.WebApi.Client.RequestOptions requestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            string[] _accepts = new string[] {
                "application/json"
            };

            // The JSON content type is picked from a single-entry list, so in practice it is
            // always application/json unless the selector returns null.
            var contentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (contentType != null)
                requestOptions.HeaderParameters.Add("Content-Type", contentType);

            var accept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (accept != null)
                requestOptions.HeaderParameters.Add("Accept", accept);

            // The body is attached. Serialisation happens later in the client, using the
            // configuration passed along with the request.
            requestOptions.Data = lLMCompletionRequest;

            // authentication (APIKeyHeaderAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            // authentication (APIKeyParamAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));



            // make the HTTP request
            var response = this.Client.Post<object>("/v1/muse/completion", requestOptions, this.Configuration);

            // The operation name here includes V1, matching the method name. Error mapping keyed
            // on this name relies on that spelling.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("CompletionV1MuseCompletionPost", response);
                if (exception != null) throw exception;
            }

            return response;
        }

        /// <summary>
        /// Stream message and status back for single conversation turn. The response stream can contain the following items: ChatResponseChunk: Adds a new type of content and/or output to be emitted to the conversation output ChatResponseMessage: The full response message received. This is not final and additinoal answers may be provided.  ChatResponseUpdate: Update to previous outputs. This can apply to a related item (such as status messages), or an update to a current chart that's being emitted.)
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="lLMCompletionRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of object</returns>
        public async System.Threading.Tasks.Task<object> CompletionV1MuseCompletionPostAsync(LLMCompletionRequest lLMCompletionRequest, System.Threading.CancellationToken cancellationToken = default)
        {
            // The async wrapper forwards the cancellation token. If the token is cancelled, the
            // awaited call ends with its exception and no Data is returned.
            Unity.Behavior.WebApi.Client.ApiResponse<object> localVarResponse = await CompletionV1MuseCompletionPostWithHttpInfoAsync(lLMCompletionRequest, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Stream message and status back for single conversation turn. The response stream can contain the following items: ChatResponseChunk: Adds a new type of content and/or output to be emitted to the conversation output ChatResponseMessage: The full response message received. This is not final and additinoal answers may be provided.  ChatResponseUpdate: Update to previous outputs. This can apply to a related item (such as status messages), or an update to a current chart that's being emitted.)
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="lLMCompletionRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (object)</returns>
        public async System.Threading.Tasks.Task<Unity.Behavior.WebApi.Client.ApiResponse<object>> CompletionV1MuseCompletionPostWithHttpInfoAsync(LLMCompletionRequest lLMCompletionRequest, System.Threading.CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'lLMCompletionRequest' is set
            if (lLMCompletionRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'lLMCompletionRequest' when calling DefaultApi->CompletionV1MuseCompletionPost");

            // This is the async V1 completion request. Its headers, auth and error handling mirror
            // the blocking CompletionV1MuseCompletionPostWithHttpInfo.
            Unity.Behavior.WebApi.Client.RequestOptions requestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            string[] _accepts = new string[] {
                "application/json"
            };
            string _contentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                requestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string _accept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                requestOptions.HeaderParameters.Add("Accept", _accept);

            // The request model is sent as the body. Only null is rejected; an empty model is
            // still posted.
            requestOptions.Data = lLMCompletionRequest;
            // authentication (APIKeyHeaderAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            // authentication (APIKeyParamAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));


            // make the HTTP request
            var response = await this.AsynchronousClient.PostAsync<object>("/v1/muse/completion", requestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // Both the sync and async V1 completion calls report the same operation name, so one
            // factory rule covers both.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("CompletionV1MuseCompletionPost", response);
                if (exception != null) throw exception;
            }

            return response;
        }




        /// <summary>
        /// Create a new conversation, or get an existing by Id. (deprecated) If the userEntity is generic, a generic conversation id is created. This support creating a generic conversation id for any template.
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="createConversationRequest"></param>
        /// <returns>Conversation</returns>
        [Obsolete]
        public Conversation CreateConversationMuseConversationPost(CreateConversationRequest createConversationRequest)
        {
            // This is the deprecated blocking create-or-fetch conversation call. The server
            // decides whether a new conversation is created or an existing one is returned.
            Unity.Behavior.WebApi.Client.ApiResponse<Conversation> localVarResponse = CreateConversationMuseConversationPostWithHttpInfo(createConversationRequest);
            // Only the Conversation payload is returned. Status and headers are dropped.
            return localVarResponse.Data;
        }

        /// <summary>
        /// Create a new conversation, or get an existing by Id. (deprecated) If the userEntity is generic, a generic conversation id is created. This support creating a generic conversation id for any template.
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="createConversationRequest"></param>
        /// <returns>ApiResponse of Conversation</returns>
        [Obsolete]
        public Unity.Behavior.WebApi.Client.ApiResponse<Conversation> CreateConversationMuseConversationPostWithHttpInfo(CreateConversationRequest createConversationRequest)
        {
            // verify the required parameter 'createConversationRequest' is set
            if (createConversationRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'createConversationRequest' when calling DefaultApi->CreateConversationMuseConversationPost");

            // This request is built to the same pattern as the chat and completion requests, with
            // a JSON body and a JSON response.
            Unity.Behavior.WebApi.Client.RequestOptions requestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            string[] _accepts = new string[] {
                "application/json"
            };

            // The Content-Type header is added only when the selector returns a value.
            var contentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (contentType != null)
                requestOptions.HeaderParameters.Add("Content-Type", contentType);

            var accept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (accept != null)
                requestOptions.HeaderParameters.Add("Accept", accept);

            // The create-conversation request object becomes the JSON body. Which fields it
            // carries decides whether the server creates a conversation or fetches one.
            requestOptions.Data = createConversationRequest;

            // authentication (APIKeyHeaderAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            // authentication (APIKeyParamAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));



            // make the HTTP request
            var response = this.Client.Post<Conversation>("/muse/conversation", requestOptions, this.Configuration);

            // Raising exceptions here is left entirely to the configured factory. With no factory,
            // a failed call still returns a response object.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("CreateConversationMuseConversationPost", response);
                if (exception != null) throw exception;
            }

            return response;
        }

        /// <summary>
        /// Create a new conversation, or get an existing by Id. (deprecated) If the userEntity is generic, a generic conversation id is created. This support creating a generic conversation id for any template.
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="createConversationRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of Conversation</returns>
        [Obsolete]
        public async System.Threading.Tasks.Task<Conversation> CreateConversationMuseConversationPostAsync(CreateConversationRequest createConversationRequest, System.Threading.CancellationToken cancellationToken = default)
        {
            // The async wrapper returns the Conversation from Data. An ApiException from the inner
            // call is not caught here.
            Unity.Behavior.WebApi.Client.ApiResponse<Conversation> localVarResponse = await CreateConversationMuseConversationPostWithHttpInfoAsync(createConversationRequest, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Create a new conversation, or get an existing by Id. (deprecated) If the userEntity is generic, a generic conversation id is created. This support creating a generic conversation id for any template.
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="createConversationRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (Conversation)</returns>
        [Obsolete]
        public async System.Threading.Tasks.Task<Unity.Behavior.WebApi.Client.ApiResponse<Conversation>> CreateConversationMuseConversationPostWithHttpInfoAsync(CreateConversationRequest createConversationRequest, System.Threading.CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'createConversationRequest' is set
            if (createConversationRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'createConversationRequest' when calling DefaultApi->CreateConversationMuseConversationPost");

            // This is the async deprecated conversation request, and it targets /muse/conversation
            // with no version prefix.
            Unity.Behavior.WebApi.Client.RequestOptions requestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            string[] _accepts = new string[] {
                "application/json"
            };
            string _contentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                requestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string _accept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                requestOptions.HeaderParameters.Add("Accept", _accept);

            // The body is set from the validated, non-null request.
            requestOptions.Data = createConversationRequest;
            // authentication (APIKeyHeaderAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            // authentication (APIKeyParamAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));


            // make the HTTP request
            var response = await this.AsynchronousClient.PostAsync<Conversation>("/muse/conversation", requestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The operation name matches the sync deprecated form, so errors from both forms are
            // classified alike.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("CreateConversationMuseConversationPost", response);
                if (exception != null) throw exception;
            }

            return response;
        }



        /// <summary>
        /// Create a new conversation, or get an existing by Id. If the userEntity is generic, a generic conversation id is created. This support creating a generic conversation id for any template.
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="createConversationRequest"></param>
        /// <returns>Conversation</returns>
        public Conversation CreateConversationV1MuseConversationPost(CreateConversationRequest createConversationRequest)
        {
            // The current blocking create-or-fetch conversation call returns only the deserialised
            // Conversation.
            Unity.Behavior.WebApi.Client.ApiResponse<Conversation> localVarResponse = CreateConversationV1MuseConversationPostWithHttpInfo(createConversationRequest);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Create a new conversation, or get an existing by Id. If the userEntity is generic, a generic conversation id is created. This support creating a generic conversation id for any template.
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="createConversationRequest"></param>
        /// <returns>ApiResponse of Conversation</returns>
        public Unity.Behavior.WebApi.Client.ApiResponse<Conversation> CreateConversationV1MuseConversationPostWithHttpInfo(CreateConversationRequest createConversationRequest)
        {
            // verify the required parameter 'createConversationRequest' is set
            if (createConversationRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'createConversationRequest' when calling DefaultApi->CreateConversationV1MuseConversationPost");

            // This is the same request shape as the deprecated form, except that it posts to
            // /v1/muse/conversation.
            Unity.Behavior.WebApi.Client.RequestOptions requestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            string[] _accepts = new string[] {
                "application/json"
            };

            // The JSON content type is selected for the request body.
            var contentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (contentType != null)
                requestOptions.HeaderParameters.Add("Content-Type", contentType);

            var accept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (accept != null)
                requestOptions.HeaderParameters.Add("Accept", accept);

            // The request object becomes the JSON body.
            requestOptions.Data = createConversationRequest;

            // authentication (APIKeyHeaderAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            // authentication (APIKeyParamAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));



            // make the HTTP request
            var response = this.Client.Post<Conversation>("/v1/muse/conversation", requestOptions, this.Configuration);

            // The V1 name is passed to the factory so that it can be told apart from the
            // deprecated conversation call.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("CreateConversationV1MuseConversationPost", response);
                if (exception != null) throw exception;
            }

            return response;
        }

        /// <summary>
        /// Create a new conversation, or get an existing by Id. If the userEntity is generic, a generic conversation id is created. This support creating a generic conversation id for any template.
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="createConversationRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of Conversation</returns>
        public async System.Threading.Tasks.Task<Conversation> CreateConversationV1MuseConversationPostAsync(CreateConversationRequest createConversationRequest, System.Threading.CancellationToken cancellationToken = default)
        {
            // The async V1 wrapper forwards cancellation and returns only Data.
            Unity.Behavior.WebApi.Client.ApiResponse<Conversation> localVarResponse = await CreateConversationV1MuseConversationPostWithHttpInfoAsync(createConversationRequest, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Create a new conversation, or get an existing by Id. If the userEntity is generic, a generic conversation id is created. This support creating a generic conversation id for any template.
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="createConversationRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (Conversation)</returns>
        public async System.Threading.Tasks.Task<Unity.Behavior.WebApi.Client.ApiResponse<Conversation>> CreateConversationV1MuseConversationPostWithHttpInfoAsync(CreateConversationRequest createConversationRequest, System.Threading.CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'createConversationRequest' is set
            if (createConversationRequest == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'createConversationRequest' when calling DefaultApi->CreateConversationV1MuseConversationPost");

            // This is the async V1 conversation request, built exactly like its blocking twin.
            Unity.Behavior.WebApi.Client.RequestOptions requestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            string[] _accepts = new string[] {
                "application/json"
            };
            string _contentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                requestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string _accept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                requestOptions.HeaderParameters.Add("Accept", _accept);

            // The validated request is attached as the body.
            requestOptions.Data = createConversationRequest;
            // authentication (APIKeyHeaderAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            // authentication (APIKeyParamAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));


            // make the HTTP request
            var response = await this.AsynchronousClient.PostAsync<Conversation>("/v1/muse/conversation", requestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // Errors are turned into exceptions only if the factory returns a non-null exception.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("CreateConversationV1MuseConversationPost", response);
                if (exception != null) throw exception;
            }

            return response;
        }




        /// <summary>
        /// Delete the fragment in the conversation. (deprecated)
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="fragmentId"></param>
        /// <returns>ErrorResponse</returns>
        [Obsolete]
        public ErrorResponse DeleteConversationFragmentMuseConversationConversationIdFragmentFragmentIdDelete(string conversationId, string fragmentId)
        {
            // This is the deprecated blocking fragment delete. The server's answer is typed as
            // ErrorResponse, so a successful delete also yields that model or a null Data.
            Unity.Behavior.WebApi.Client.ApiResponse<ErrorResponse> localVarResponse = DeleteConversationFragmentMuseConversationConversationIdFragmentFragmentIdDeleteWithHttpInfo(conversationId, fragmentId);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Delete the fragment in the conversation. (deprecated)
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="fragmentId"></param>
        /// <returns>ApiResponse of ErrorResponse</returns>
        [Obsolete]
        public Unity.Behavior.WebApi.Client.ApiResponse<ErrorResponse> DeleteConversationFragmentMuseConversationConversationIdFragmentFragmentIdDeleteWithHttpInfo(string conversationId, string fragmentId)
        {
            // verify the required parameter 'conversationId' is set
            if (conversationId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'conversationId' when calling DefaultApi->DeleteConversationFragmentMuseConversationConversationIdFragmentFragmentIdDelete");
            // verify the required parameter 'fragmentId' is set
            if (fragmentId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'fragmentId' when calling DefaultApi->DeleteConversationFragmentMuseConversationConversationIdFragmentFragmentIdDelete");

            // A delete sends no body. Both ids travel in the path instead.
            Unity.Behavior.WebApi.Client.RequestOptions requestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            // The content-type list is empty because there is no body. With nothing to choose, the
            // selector is expected to yield null, so no Content-Type header is added.
            string[] _contentTypes = new string[] {
            };

            string[] _accepts = new string[] {
                "application/json"
            };

            // The null check matters here. With the empty list above, skipping it would try to add
            // a null Content-Type header.
            var contentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (contentType != null)
                requestOptions.HeaderParameters.Add("Content-Type", contentType);

            // The Accept header is still JSON, because the reply is deserialised as ErrorResponse.
            var accept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (accept != null)
                requestOptions.HeaderParameters.Add("Accept", accept);

            // Both ids are checked only for null. An empty string still passes and ends up as an
            // empty path segment.
            requestOptions.PathParameters.Add("conversation_id", Unity.Behavior.WebApi.Client.ClientUtils.ParameterToString(conversationId)); // path parameter
            // The keys conversation_id and fragment_id must match the placeholders in the path
            // template exactly, or the placeholders will not be filled.
            requestOptions.PathParameters.Add("fragment_id", Unity.Behavior.WebApi.Client.ClientUtils.ParameterToString(fragmentId)); // path parameter

            // authentication (APIKeyHeaderAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            // authentication (APIKeyParamAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));



            // make the HTTP request
            var response = this.Client.Delete<ErrorResponse>("/muse/conversation/{conversation_id}/fragment/{fragment_id}", requestOptions, this.Configuration);

            // As with the other calls, a failed delete raises an exception only when a factory is
            // configured and returns one.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DeleteConversationFragmentMuseConversationConversationIdFragmentFragmentIdDelete", response);
                if (exception != null) throw exception;
            }

            // The full response is returned, so callers can read the status code to confirm that
            // the delete happened.
            return response;
        }

        /// <summary>
        /// Delete the fragment in the conversation. (deprecated)
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="fragmentId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        [Obsolete]
        public async System.Threading.Tasks.Task<ErrorResponse> DeleteConversationFragmentMuseConversationConversationIdFragmentFragmentIdDeleteAsync(string conversationId, string fragmentId, System.Threading.CancellationToken cancellationToken = default)
        {
            // The async deprecated delete returns only the ErrorResponse body.
            Unity.Behavior.WebApi.Client.ApiResponse<ErrorResponse> localVarResponse = await DeleteConversationFragmentMuseConversationConversationIdFragmentFragmentIdDeleteWithHttpInfoAsync(conversationId, fragmentId, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Delete the fragment in the conversation. (deprecated)
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="fragmentId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        [Obsolete]
        public async System.Threading.Tasks.Task<Unity.Behavior.WebApi.Client.ApiResponse<ErrorResponse>> DeleteConversationFragmentMuseConversationConversationIdFragmentFragmentIdDeleteWithHttpInfoAsync(string conversationId, string fragmentId, System.Threading.CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'conversationId' is set
            if (conversationId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'conversationId' when calling DefaultApi->DeleteConversationFragmentMuseConversationConversationIdFragmentFragmentIdDelete");
            // verify the required parameter 'fragmentId' is set
            if (fragmentId == null)
                throw new Unity.Behavior.WebApi.Client.ApiException(400, "Missing required parameter 'fragmentId' when calling DefaultApi->DeleteConversationFragmentMuseConversationConversationIdFragmentFragmentIdDelete");

            // This is the async deprecated fragment delete: no body, two path parameters, and JSON
            // accepted.
            Unity.Behavior.WebApi.Client.RequestOptions requestOptions = new Unity.Behavior.WebApi.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };

            string[] _accepts = new string[] {
                "application/json"
            };

            // The list of request types is empty, so the Content-Type header is normally left off.
            var contentType = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (contentType != null)
                requestOptions.HeaderParameters.Add("Content-Type", contentType);

            var accept = Unity.Behavior.WebApi.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (accept != null)
                requestOptions.HeaderParameters.Add("Accept", accept);

            // The ids are stringified through ParameterToString before the client substitutes them
            // into the path.
            requestOptions.PathParameters.Add("conversation_id", Unity.Behavior.WebApi.Client.ClientUtils.ParameterToString(conversationId)); // path parameter
            requestOptions.PathParameters.Add("fragment_id", Unity.Behavior.WebApi.Client.ClientUtils.ParameterToString(fragmentId)); // path parameter

            // authentication (APIKeyHeaderAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.HeaderParameters.Add("access_token", this.Configuration.GetApiKeyWithPrefix("access_token"));
            // authentication (APIKeyParamAuth) required
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("access_token")))
                requestOptions.QueryParameters.Add(Unity.Behavior.WebApi.Client.ClientUtils.ParameterToMultiMap("", "access_token", this.Configuration.GetApiKeyWithPrefix("access_token")));


            // make the HTTP request
            var response = await this.AsynchronousClient.DeleteAsync<ErrorResponse>("/muse/conversation/{conversation_id}/fragment/{fragment_id}", requestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The operation name is shared with the sync deprecated delete.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DeleteConversationFragmentMuseConversationConversationIdFragmentFragmentIdDelete", response);
                if (exception != null) throw exception;
            }

            return response;
        }



        /// <summary>
        /// Delete the fragment in the conversation.
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="fragmentId"></param>
        /// <returns>ErrorResponse</returns>
        public ErrorResponse DeleteConversationFragmentV1MuseConversationConversationIdFragmentFragmentIdDelete(string conversationId, string fragmentId)
        {
            // This is the blocking V1 fragment delete. It returns only the ErrorResponse payload;
            // exceptions come from the WithHttpInfo call it delegates to.
            Unity.Behavior.WebApi.Client.ApiResponse<ErrorResponse> localVarResponse = DeleteConversationFragmentV1MuseConversationConversationIdFragmentFragmentIdDeleteWithHttpInfo(conversationId, fragmentId);
            // Data may be null on a bodyless success. Callers must not assume an ErrorResponse
            // object is present.
            return localVarResponse.Data;
        }
    }
}
