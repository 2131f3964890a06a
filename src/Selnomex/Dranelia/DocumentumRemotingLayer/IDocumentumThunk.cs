/*
 * Defines the WCF service contract through which clients reach the repository remotely. It covers
 * repository names, login and session handling, user and group lookup, content retrieval, check-in
 * and locking, notes, rendition queueing, external inbox review items, folder browsing and audit
 * entries. Every operation except GetDocbaseNames, LoginUser and ImpersonateUser takes a sessionId
 * string as its first argument. Whatever that string refers to therefore lives with the
 * implementation, not in the contract.
 */
using System;
using System.ServiceModel;

namespace Selnomex.Dranelia.DocumentumRemotingLayer
{
    /// <summary>
    /// Operation and parameter names form the message contract, so renaming a parameter changes the
    /// serialized element names and breaks existing clients. Overloads would need distinct
    /// OperationContract names.
    /// </summary>
    [ServiceContract]
    public interface IDocumentumThunk
    {
        [OperationContract]
        string[] GetDocbaseNames();

        [OperationContract]
        string LoginUser(string userName, string password, string domain, string userArg1);

        [OperationContract]
        bool IsValidLoginSession(string sessionId);

        [OperationContract]
        void Logout(string sessionId);

        [OperationContract]
        string UserNameField(string sessionId);

        /// <summary>
        /// The DTO types come from other namespaces and must stay serializable by WCF for these
        /// operations to carry them.
        /// </summary>
        [OperationContract]
        BSInterface.DTOs.ExternalUserDTO[] FindUser(string sessionId, string docbaseName, string fieldName, string fieldValue, bool showInactiveUsers);

        [OperationContract]
        SystemConnectorCommon.DTOs.ExternalGroupMemberDTO[] GetDocumentumGroupMembers(string sessionId, string extSource, string grouprid, string docbaseName, bool traverseGroups);

        [OperationContract]
        string GetGroupNameByExtRef(string sessionId, string extSource, string extRef);

        [OperationContract]
        BSInterface.DTOs.ExternalGroupDTO[] FindGroup(string sessionId, string extSource, string groupName);

        /// <summary>
        /// Instead of a sessionId, this operation takes a superuser's credentials plus a repository
        /// name and a target username.
        /// </summary>
        [OperationContract]
        string ImpersonateUser(string superUser, string superUserPassword, string repoName, string username);

        [OperationContract]
        bool CancelCheckout(string sessionId, string objectId);
        [OperationContract]
        DocumentumFileInfo GetFileInfo(string sessionId, string objId, string requiredLabel);

        [OperationContract]
        string GetVdocObjectId(string sessionId, string objectId);

        [OperationContract]
        BSInterface.DTOs.FileContentDTO GetFileContent(string sessionId, string extSource, string objId, string docAction, string renditionFormat, string userToCheckPermissionsFor);

        [OperationContract]
        void QueueAutoRender(string sessionId, string objId, string autorendererName, string renditionEventName, string PDFRenditionRequestMessage);

        [OperationContract]
        void AddNoteToObject(string sessionId, string objId, byte[] fileData, string contentType, string objectName);

        [OperationContract]
        bool RemoveNoteFromObject(string sessionId, string objId, string objectName);

        /// <summary>
        /// contents reuses the FileContentDTO type that GetFileContent returns. checkinMode is an
        /// int and setCurrentIfNoLabel a string, and the contract constrains neither value.
        /// </summary>
        [OperationContract]
        string CheckinDocument(string sessionId, string extSource, string objId, int checkinMode, BSInterface.DTOs.FileContentDTO contents, string extraInfo, string checkInDescription, string setCurrentIfNoLabel);

        [OperationContract]
        void LockDocument(string sessionId, string objId);

        /// <summary>
        /// The four participant arrays are separate parameters whose lengths the contract does not
        /// tie together. deletedReview and compoundReview travel as strings, not bools.
        /// </summary>
        [OperationContract]
        void UpdateExternalInboxReviewItems(string sessionId, string extSource, int reviewId, string reviewTitle, string reviewStatus, DateTime dueDate, string reviewOwner, int workgroupId, string workgroup, string description, int[] participantSubjectIds, string[] participantFullNames, string[] participantRoles, string[] participantStatuses, string deletedReview, bool includeParticipants, int parentReviewId, string compoundReview);

        [OperationContract]
        void DeleteExternalInboxReviewItems(string sessionId, string extSource, int reviewId);

        /// <summary>
        /// The result is a string rather than a bool, and requiredPermission is a plain int.
        /// </summary>
        [OperationContract]
        string HasUserRequiredPermissionOnDocument(string sessionId, string objId, string userName, int requiredPermission);

        [OperationContract]
        DocumentumFileInfo[] ListCabinets(string sessionId);

        [OperationContract]
        DocumentumFileInfo[] ListChildren(string sessionId, string parentNodeValue);

        [OperationContract]
        DocumentumFileInfo[] ListFolders(string sessionId, string parentNodeValue);

        /// <summary>
        /// string1 to string5 are untyped slots passed through as they are.
        /// </summary>
        [OperationContract]
        string CreateAuditTrailEntry(string sessionId, string objectId, string eventName, string eventSource,
                                        string string1, string string2, string string3, string string4, string string5, string userName);
    }
}
