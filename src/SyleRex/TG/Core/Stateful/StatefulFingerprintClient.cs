/*
 * Sends fingerprint-service requests on top of shared client state. Each public method builds a
 * typed request, fills ids from cm, wraps the caller's optional success and failure handlers in an
 * AsyncCallback, and hands both, through Catch, to a StatelessTgClient. Methods that send cm.Jwt
 * do their send inside WithToken. Mapping, identity creation and the two logins send a null token,
 * and only the logins also pass the salt and cm.Key. CreateIdentity also checks and sets
 * credential-manager state, so it only proceeds while no identity exists.
 */
using System;
using System.Collections.Generic;
using SyleRex.TG.Core.Credentials;
using SyleRex.TG.Core.Environment;
using SyleRex.TG.Core.Model;
using SyleRex.TG.Core.Model.Requests.Fingerprint;
using SyleRex.TG.Core.Model.Responses.Fingerprint;
using SyleRex.TG.Core.Net;
using SyleRex.TG.Core.Stateless;

namespace SyleRex.TG.Core.Stateful {
    public class StatefulFingerprintClient : StatefulClientBase {
        /// <summary>
        /// Read once from the environment at construction; only the two login methods use it,
        /// passed alongside cm.Key.
        /// </summary>
        private readonly string salt;

        internal StatefulFingerprintClient(IEnvironment environment, IStateManagerMediator stateManagerMediator) :
            base(stateManagerMediator) {
            salt = environment.Salt;
            // Every request from this class goes to the endpoint given by environment.Fingerprint.
            statelessClient = new StatelessTgClient(environment.Fingerprint);
        }

        public void MapSecondaryIds(List<string> secondaryIds,
            Action<TGResponse<MappingResponse>> onSuccess = null, Action<Exception> onFail = null) {
            var request = new MappingRequest {SecondaryIds = secondaryIds, ApplicationId = cm.AppId};
            var callback = new AsyncCallback<MappingResponse>(onSuccess, onFail);
            statelessClient.SendRequest(request, null, Catch(request, callback));
        }

        public void CreateIdentity(SecondaryIdentifier sid,
            Action<TGResponse<FullIdentity>> onSuccess = null, Action<Exception> onFail = null) {
            var status = stateManagerMediator.CredentialManager.Status;
            // Checked before any request is built or any flag is changed: when the status is
            // anything but NoIdentityCreated, a ConcurrentInitException is thrown synchronously to
            // the caller instead of reaching onFail.
            if (status != CredentialsStatus.NoIdentityCreated) {
                throw new ConcurrentInitException(
                    $"Tried to create new identity while client status was {status}");
            }

            // Set before sending. The lambda given to AsyncCallback below is what sets
            // ClientBlocked back to false, so the flag stays set until that lambda runs.
            stateManagerMediator.CredentialManager.ClientBlocked = true;
            var request = new CreateIdentityRequest {
                SecondaryIdentifier = sid, ApplicationId = cm.AppId
            };
            var callback = new AsyncCallback<FullIdentity>(onSuccess,
                onFail, () => { cm.ClientBlocked = false; });
            statelessClient.SendRequest(request, null, Catch(request, callback));
        }

        public void LoginByPrimaryId(Action<TGResponse<Identity>> onSuccess = null,
            Action<Exception> onFail = null) {
            var request = new PrimaryIdLoginRequest {PrimaryId = cm.PrimaryId, ApplicationId = cm.AppId};
            var callback = new AsyncCallback<Identity>(onSuccess, onFail);
            // Sent with a null token; the salt and Key are passed as the extra arguments instead.
            statelessClient.SendRequest(request, null, Catch(request, callback), salt, cm.Key);
        }

        public void LoginBySecondaryId(string secondaryId, SecondaryIdData data,
            Action<TGResponse<Identity>> onSuccess = null, Action<Exception> onFail = null) {
            var request = new SecondaryIdLoginRequest(secondaryId) {
                ApplicationId = cm.AppId, Data = data
            };
            var callback = new AsyncCallback<Identity>(onSuccess, onFail);
            statelessClient.SendRequest(request, null, Catch(request, callback), salt, cm.Key);
        }

        public void RetrieveIdentity(string identityId, Action<TGResponse<FullIdentity>> onSuccess = null,
            Action<Exception> onFail = null) {
            var request = new RetrieveIdentityRequest(identityId);
            var callback = new AsyncCallback<FullIdentity>(onSuccess, onFail);
            // ApplicationId and PrimaryId are assigned inside the lambda, so they take the values
            // cm holds when WithToken runs it, not the values at the time RetrieveIdentity was
            // called.
            WithToken(() => {
                request.ApplicationId = cm.AppId;
                request.PrimaryId = cm.PrimaryId;
                statelessClient.SendRequest(request, cm.Jwt, Catch(request, callback));
            });
        }

        public void BindIdentity(SecondaryIdentifier sid,
            Action<TGResponse<FullIdentity>> onSuccess = null, Action<Exception> onFail = null) {
            var callback = new AsyncCallback<FullIdentity>(onSuccess, onFail);
            var request = new BindIdentityRequest {SecondaryIdentifier = sid};
            // Unlike RetrieveIdentity, the ids are copied here before WithToken, so later changes
            // to cm before the send are not seen by this request.
            request.ApplicationId = cm.AppId;
            request.PrimaryId = cm.PrimaryId;
            WithToken(() => { statelessClient.SendRequest(request, cm.Jwt, Catch(request, callback)); });
        }

        public void GetVendorUserData(string id, Action<TGResponse<VendorUserData>> onSuccess = null, Action<Exception> onFail = null) {
            var callback = new AsyncCallback<VendorUserData>(onSuccess, onFail);
            WithToken(() => {
                // Created inside the lambda, so PrimaryId is read only when WithToken runs it.
                var request = new GetVendorUserDataRequest(id);
                request.PrimaryId = cm.PrimaryId;
                statelessClient.SendRequest(request, cm.Jwt, Catch(request, callback));
            });
        }

        public void SetVendorUserData(string id, Dictionary<string, object> vendorUserData, Action<TGResponse<Identity>> onSuccess = null, Action<Exception> onFail = null) {
            var callback = new AsyncCallback<Identity>(onSuccess, onFail);
            WithToken(() => {
                // vendorUserData is placed on the request as given, with no check here for null or
                // empty dictionaries.
                var request = new SetVendorUserDataRequest(){VendorData = vendorUserData, Id = id};
                request.PrimaryId = cm.PrimaryId;
                request.ApplicationId = cm.AppId;
                statelessClient.SendRequest(request, cm.Jwt, Catch(request, callback));
            });
        }
    }
}
