using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.Mime;
using Unity.Behavior.WebApi.Client;
using Unity.Behavior.WebApi.Model;

namespace Unity.Behavior.WebApi.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal interface IDefaultApiAsync : IApiAccessor
    {
        #region Asynchronous Operations
        /// <summary>
        /// (Deprecated) Action
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionCodeRepairRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of object</returns>
        [Obsolete]
        System.Threading.Tasks.Task<object> ActionCodeRepairMuseAgentCodeRepairPostAsync(ActionCodeRepairRequest actionCodeRepairRequest, System.Threading.CancellationToken cancellationToken = default);
        
        /// <summary>
        /// (Deprecated) Action
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionCodeRepairRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (object)</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ApiResponse<object>> ActionCodeRepairMuseAgentCodeRepairPostWithHttpInfoAsync(ActionCodeRepairRequest actionCodeRepairRequest, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// Action
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionCodeRepairRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of object</returns>
        System.Threading.Tasks.Task<object> ActionCodeRepairV1MuseAgentCodeRepairPostAsync(ActionCodeRepairRequest actionCodeRepairRequest, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Action
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionCodeRepairRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (object)</returns>
        System.Threading.Tasks.Task<ApiResponse<object>> ActionCodeRepairV1MuseAgentCodeRepairPostWithHttpInfoAsync(ActionCodeRepairRequest actionCodeRepairRequest, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// (Deprecated) Action
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of object</returns>
        [Obsolete]
        System.Threading.Tasks.Task<object> ActionMuseAgentActionPostAsync(ActionRequest actionRequest, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// (Deprecated) Action
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (object)</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ApiResponse<object>> ActionMuseAgentActionPostWithHttpInfoAsync(ActionRequest actionRequest, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// Action
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of object</returns>
        System.Threading.Tasks.Task<object> ActionV1MuseAgentActionPostAsync(ActionRequest actionRequest, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Action
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="actionRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (object)</returns>
        System.Threading.Tasks.Task<ApiResponse<object>> ActionV1MuseAgentActionPostWithHttpInfoAsync(ActionRequest actionRequest, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// (Deprecated)  A Chat Request Success Response Object
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="chatRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of object</returns>
        [Obsolete]
        System.Threading.Tasks.Task<object> ChatMuseChatPostAsync(ChatRequest chatRequest, System.Threading.CancellationToken cancellationToken = default);
        
        /// <summary>
        /// (Deprecated)  A Chat Request Success Response Object
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="chatRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (object)</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ApiResponse<object>> ChatMuseChatPostWithHttpInfoAsync(ChatRequest chatRequest, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        ///  A Chat Request Success Response Object
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="chatRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of object</returns>
        System.Threading.Tasks.Task<object> ChatV1MuseChatPostAsync(ChatRequest chatRequest, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        ///  A Chat Request Success Response Object
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="chatRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (object)</returns>
        System.Threading.Tasks.Task<ApiResponse<object>> ChatV1MuseChatPostWithHttpInfoAsync(ChatRequest chatRequest, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// (Deprecated) LLM Completion Endpoint
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="lLMCompletionRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of object</returns>
        [Obsolete]
        System.Threading.Tasks.Task<object> CompletionMuseCompletionPostAsync(LLMCompletionRequest lLMCompletionRequest, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// (Deprecated) LLM Completion Endpoint
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="lLMCompletionRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (object)</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ApiResponse<object>> CompletionMuseCompletionPostWithHttpInfoAsync(LLMCompletionRequest lLMCompletionRequest, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// LLM Completion Endpoint
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="lLMCompletionRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of object</returns>
        System.Threading.Tasks.Task<object> CompletionV1MuseCompletionPostAsync(LLMCompletionRequest lLMCompletionRequest, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// LLM Completion Endpoint
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="lLMCompletionRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (object)</returns>
        System.Threading.Tasks.Task<ApiResponse<object>> CompletionV1MuseCompletionPostWithHttpInfoAsync(LLMCompletionRequest lLMCompletionRequest, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// (Deprecated)  Store new conversation
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="createConversationRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of Conversation</returns>
        [Obsolete]
        System.Threading.Tasks.Task<Conversation> CreateConversationMuseConversationPostAsync(CreateConversationRequest createConversationRequest, System.Threading.CancellationToken cancellationToken = default);        
        
        /// <summary>
        /// (Deprecated)  Store new conversation
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="createConversationRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (Conversation)</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ApiResponse<Conversation>> CreateConversationMuseConversationPostWithHttpInfoAsync(CreateConversationRequest createConversationRequest, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        ///  Store new conversation
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="createConversationRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of Conversation</returns>
        System.Threading.Tasks.Task<Conversation> CreateConversationV1MuseConversationPostAsync(CreateConversationRequest createConversationRequest, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        ///  Store new conversation
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="createConversationRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (Conversation)</returns>
        System.Threading.Tasks.Task<ApiResponse<Conversation>> CreateConversationV1MuseConversationPostWithHttpInfoAsync(CreateConversationRequest createConversationRequest, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// (Deprecated)  Delete a conversation fragment
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="fragmentId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ErrorResponse> DeleteConversationFragmentMuseConversationConversationIdFragmentFragmentIdDeleteAsync(string conversationId, string fragmentId, System.Threading.CancellationToken cancellationToken = default);        
        
        /// <summary>
        /// (Deprecated)  Delete a conversation fragment
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="fragmentId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> DeleteConversationFragmentMuseConversationConversationIdFragmentFragmentIdDeleteWithHttpInfoAsync(string conversationId, string fragmentId, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        ///  Delete a conversation fragment
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="fragmentId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        System.Threading.Tasks.Task<ErrorResponse> DeleteConversationFragmentV1MuseConversationConversationIdFragmentFragmentIdDeleteAsync(string conversationId, string fragmentId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        ///  Delete a conversation fragment
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="fragmentId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> DeleteConversationFragmentV1MuseConversationConversationIdFragmentFragmentIdDeleteWithHttpInfoAsync(string conversationId, string fragmentId, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// (Deprecated)  Delete a conversation
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ErrorResponse> DeleteConversationMuseConversationConversationIdDeleteAsync(string conversationId, System.Threading.CancellationToken cancellationToken = default);        
        
        /// <summary>
        /// (Deprecated)  Delete a conversation
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> DeleteConversationMuseConversationConversationIdDeleteWithHttpInfoAsync(string conversationId, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        ///  Delete a conversation
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        System.Threading.Tasks.Task<ErrorResponse> DeleteConversationV1MuseConversationConversationIdDeleteAsync(string conversationId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        ///  Delete a conversation
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> DeleteConversationV1MuseConversationConversationIdDeleteWithHttpInfoAsync(string conversationId, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// (Deprecated)  Delete conversations matching tags
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tags">List of tags to filter preference scores by (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ErrorResponse> DeleteConversationsByTagsMuseConversationsByTagsDeleteAsync(List<string> tags = default, System.Threading.CancellationToken cancellationToken = default);        
        
        /// <summary>
        /// (Deprecated)  Delete conversations matching tags
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tags">List of tags to filter preference scores by (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> DeleteConversationsByTagsMuseConversationsByTagsDeleteWithHttpInfoAsync(List<string> tags = default, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        ///  Delete conversations matching tags
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tags">List of tags to filter preference scores by (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        System.Threading.Tasks.Task<ErrorResponse> DeleteConversationsByTagsV1MuseConversationsByTagsDeleteAsync(List<string> tags = default, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        ///  Delete conversations matching tags
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tags">List of tags to filter preference scores by (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> DeleteConversationsByTagsV1MuseConversationsByTagsDeleteWithHttpInfoAsync(List<string> tags = default, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// (Deprecated)  Feedback
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="feedback"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ErrorResponse> FeedbackMuseFeedbackPostAsync(Feedback feedback, System.Threading.CancellationToken cancellationToken = default);        
        
        /// <summary>
        /// (Deprecated)  Feedback
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="feedback"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> FeedbackMuseFeedbackPostWithHttpInfoAsync(Feedback feedback, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        ///  Feedback
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="feedback"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        System.Threading.Tasks.Task<ErrorResponse> FeedbackV1MuseFeedbackPostAsync(Feedback feedback, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        ///  Feedback
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="feedback"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> FeedbackV1MuseFeedbackPostWithHttpInfoAsync(Feedback feedback, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// (Deprecated)  Retrieve stored conversation object
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ResponseGetConversationMuseConversationConversationIdGet</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ResponseGetConversationMuseConversationConversationIdGet> GetConversationMuseConversationConversationIdGetAsync(string conversationId, System.Threading.CancellationToken cancellationToken = default);        
        
        /// <summary>
        /// (Deprecated)  Retrieve stored conversation object
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ResponseGetConversationMuseConversationConversationIdGet)</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ApiResponse<ResponseGetConversationMuseConversationConversationIdGet>> GetConversationMuseConversationConversationIdGetWithHttpInfoAsync(string conversationId, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        ///  Retrieve stored conversation object
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ResponseGetConversationV1MuseConversationConversationIdGet</returns>
        System.Threading.Tasks.Task<ResponseGetConversationV1MuseConversationConversationIdGet> GetConversationV1MuseConversationConversationIdGetAsync(string conversationId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        ///  Retrieve stored conversation object
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ResponseGetConversationV1MuseConversationConversationIdGet)</returns>
        System.Threading.Tasks.Task<ApiResponse<ResponseGetConversationV1MuseConversationConversationIdGet>> GetConversationV1MuseConversationConversationIdGetWithHttpInfoAsync(string conversationId, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// (Deprecated)  Get conversations
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tags">List of tags to filter by and/or include with each result. (optional)</param>
        /// <param name="skipProjectTag">Should it skip retrieving the current project id tags relevant conversations (optional)</param>
        /// <param name="limit">Restrict the number of results returned by the request. (optional)</param>
        /// <param name="skip">Skip a number of results from the response. (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;ConversationInfo&gt;</returns>
        [Obsolete]
        System.Threading.Tasks.Task<List<ConversationInfo>> GetConversationsMuseConversationGetAsync(string tags = default, bool? skipProjectTag = default, int? limit = default, int? skip = default, System.Threading.CancellationToken cancellationToken = default);        
        
        /// <summary>
        /// (Deprecated)  Get conversations
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tags">List of tags to filter by and/or include with each result. (optional)</param>
        /// <param name="skipProjectTag">Should it skip retrieving the current project id tags relevant conversations (optional)</param>
        /// <param name="limit">Restrict the number of results returned by the request. (optional)</param>
        /// <param name="skip">Skip a number of results from the response. (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;ConversationInfo&gt;)</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ApiResponse<List<ConversationInfo>>> GetConversationsMuseConversationGetWithHttpInfoAsync(string tags = default, bool? skipProjectTag = default, int? limit = default, int? skip = default, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        ///  Get conversations
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tags">List of tags to filter by and/or include with each result. (optional)</param>
        /// <param name="skipProjectTag">Should it skip retrieving the current project id tags relevant conversations (optional)</param>
        /// <param name="limit">Restrict the number of results returned by the request. (optional)</param>
        /// <param name="skip">Skip a number of results from the response. (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;ConversationInfo&gt;</returns>
        System.Threading.Tasks.Task<List<ConversationInfo>> GetConversationsV1MuseConversationGetAsync(string tags = default, bool? skipProjectTag = default, int? limit = default, int? skip = default, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        ///  Get conversations
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tags">List of tags to filter by and/or include with each result. (optional)</param>
        /// <param name="skipProjectTag">Should it skip retrieving the current project id tags relevant conversations (optional)</param>
        /// <param name="limit">Restrict the number of results returned by the request. (optional)</param>
        /// <param name="skip">Skip a number of results from the response. (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;ConversationInfo&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<ConversationInfo>>> GetConversationsV1MuseConversationGetWithHttpInfoAsync(string tags = default, bool? skipProjectTag = default, int? limit = default, int? skip = default, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// (Deprecated)  Get multi model list
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of Dictionary&lt;string, OptDecision&gt;</returns>
        [Obsolete]
        System.Threading.Tasks.Task<Dictionary<string, OptDecision>> GetOptMuseOptGetAsync(System.Threading.CancellationToken cancellationToken = default);        
        
        /// <summary>
        /// (Deprecated)  Get multi model list
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (Dictionary&lt;string, OptDecision&gt;)</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ApiResponse<Dictionary<string, OptDecision>>> GetOptMuseOptGetWithHttpInfoAsync(System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        ///  Get multi model list
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of Dictionary&lt;string, OptDecision&gt;</returns>
        System.Threading.Tasks.Task<Dictionary<string, OptDecision>> GetOptV1MuseOptGetAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        ///  Get multi model list
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (Dictionary&lt;string, OptDecision&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<Dictionary<string, OptDecision>>> GetOptV1MuseOptGetWithHttpInfoAsync(System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// (Deprecated)  Get conversation topic
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="organizationId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of string</returns>
        [Obsolete]
        System.Threading.Tasks.Task<string> GetTopicMuseTopicConversationIdGetAsync(string conversationId, string organizationId, System.Threading.CancellationToken cancellationToken = default);        
        
        /// <summary>
        /// (Deprecated)  Get conversation topic
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="organizationId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (string)</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ApiResponse<string>> GetTopicMuseTopicConversationIdGetWithHttpInfoAsync(string conversationId, string organizationId, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        ///  Get conversation topic
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="organizationId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of string</returns>
        System.Threading.Tasks.Task<string> GetTopicV1MuseTopicConversationIdGetAsync(string conversationId, string organizationId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        ///  Get conversation topic
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="organizationId"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (string)</returns>
        System.Threading.Tasks.Task<ApiResponse<string>> GetTopicV1MuseTopicConversationIdGetWithHttpInfoAsync(string conversationId, string organizationId, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// Health Checks
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of object</returns>
        System.Threading.Tasks.Task<object> HealthHeadHealthHeadAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Health Checks
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (object)</returns>
        System.Threading.Tasks.Task<ApiResponse<object>> HealthHeadHealthHeadWithHttpInfoAsync(System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// Health Checks
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of object</returns>
        System.Threading.Tasks.Task<object> HealthHealthGetAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Health Checks
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (object)</returns>
        System.Threading.Tasks.Task<ApiResponse<object>> HealthHealthGetWithHttpInfoAsync(System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// Healthz
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of object</returns>
        System.Threading.Tasks.Task<object> HealthzHealthzGetAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Healthz
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (object)</returns>
        System.Threading.Tasks.Task<ApiResponse<object>> HealthzHealthzGetWithHttpInfoAsync(System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// (Deprecated) Opt
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="optRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of object</returns>
        [Obsolete]
        System.Threading.Tasks.Task<object> OptMuseOptPostAsync(OptRequest optRequest, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// (Deprecated) Opt
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="optRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (object)</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ApiResponse<object>> OptMuseOptPostWithHttpInfoAsync(OptRequest optRequest, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// Opt
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="optRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of object</returns>
        System.Threading.Tasks.Task<object> OptV1MuseOptPostAsync(OptRequest optRequest, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Opt
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="optRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (object)</returns>
        System.Threading.Tasks.Task<ApiResponse<object>> OptV1MuseOptPostWithHttpInfoAsync(OptRequest optRequest, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// (Deprecated) Sets preference score of a conversation fragment
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="fragmentId"></param>
        /// <param name="conversationFragmentPatch"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ErrorResponse> PatchConversationFragmentPreferenceMuseConversationConversationIdFragmentFragmentIdPatchAsync(string conversationId, string fragmentId, ConversationFragmentPatch conversationFragmentPatch, System.Threading.CancellationToken cancellationToken = default);        
        
        /// <summary>
        /// (Deprecated) Sets preference score of a conversation fragment
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="fragmentId"></param>
        /// <param name="conversationFragmentPatch"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> PatchConversationFragmentPreferenceMuseConversationConversationIdFragmentFragmentIdPatchWithHttpInfoAsync(string conversationId, string fragmentId, ConversationFragmentPatch conversationFragmentPatch, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// Sets preference score of a conversation fragment
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="fragmentId"></param>
        /// <param name="conversationFragmentPatch"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        System.Threading.Tasks.Task<ErrorResponse> PatchConversationFragmentPreferenceV1MuseConversationConversationIdFragmentFragmentIdPatchAsync(string conversationId, string fragmentId, ConversationFragmentPatch conversationFragmentPatch, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Sets preference score of a conversation fragment
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="fragmentId"></param>
        /// <param name="conversationFragmentPatch"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> PatchConversationFragmentPreferenceV1MuseConversationConversationIdFragmentFragmentIdPatchWithHttpInfoAsync(string conversationId, string fragmentId, ConversationFragmentPatch conversationFragmentPatch, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// (Deprecated) Patch a stored conversation
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="conversationPatchRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ErrorResponse> PatchConversationMuseConversationConversationIdPatchAsync(string conversationId, ConversationPatchRequest conversationPatchRequest, System.Threading.CancellationToken cancellationToken = default);        
        
        /// <summary>
        /// (Deprecated) Patch a stored conversation
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="conversationPatchRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> PatchConversationMuseConversationConversationIdPatchWithHttpInfoAsync(string conversationId, ConversationPatchRequest conversationPatchRequest, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// Patch a stored conversation
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="conversationPatchRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ErrorResponse</returns>
        System.Threading.Tasks.Task<ErrorResponse> PatchConversationV1MuseConversationConversationIdPatchAsync(string conversationId, ConversationPatchRequest conversationPatchRequest, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Patch a stored conversation
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="conversationId"></param>
        /// <param name="conversationPatchRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ErrorResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<ErrorResponse>> PatchConversationV1MuseConversationConversationIdPatchWithHttpInfoAsync(string conversationId, ConversationPatchRequest conversationPatchRequest, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// (Deprecated) SmartContext
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="smartContextRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of SmartContextResponse</returns>
        [Obsolete]
        System.Threading.Tasks.Task<SmartContextResponse> SmartContextSmartContextPostAsync(SmartContextRequest smartContextRequest, System.Threading.CancellationToken cancellationToken = default);        
        
        /// <summary>
        /// (Deprecated) SmartContext
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="smartContextRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (SmartContextResponse)</returns>
        [Obsolete]
        System.Threading.Tasks.Task<ApiResponse<SmartContextResponse>> SmartContextSmartContextPostWithHttpInfoAsync(SmartContextRequest smartContextRequest, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// SmartContext
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="smartContextRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of SmartContextResponse</returns>
        System.Threading.Tasks.Task<SmartContextResponse> SmartContextV1SmartContextPostAsync(SmartContextRequest smartContextRequest, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// SmartContext
        /// </summary>
        /// <exception cref="Unity.Behavior.WebApi.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="smartContextRequest"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (SmartContextResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<SmartContextResponse>> SmartContextV1SmartContextPostWithHttpInfoAsync(SmartContextRequest smartContextRequest, System.Threading.CancellationToken cancellationToken = default);
        #endregion Asynchronous Operations
    }
}
