#nullable enable

using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Net.Http;
using Microsoft.Extensions.Logging;

using Rainbow.Enums;
using Rainbow.Events;
using Rainbow.Model;

using Rainbow.Delegates;
using System.Xml;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using Sharp.Xmpp.Extensions;
using System.Text.Json.Nodes;
using System.Linq.Expressions;
using Rainbow.SimpleJSON;
using Rainbow.Private;
using XmlElementEventArgs = Sharp.Xmpp.Core.XmlElementEventArgs;


namespace Rainbow
{
	/// <summary>
	/// HubTelephony API interface
	/// </summary>
	public class HubTelephony
	{
		// Log
		private readonly ILogger log;


		// The HubTelephony capability is up and running (if true)
		private bool currentHubTelephonyStatus;

		// ref to XMPP
		private readonly Rainbow.Private.Xmpp xmpp;

		// Reference to Application class
		private readonly Application application;

		// Reference to Contact class
		private readonly Contacts contacts;

		// Reference to Call class
		private readonly Rainbow.Private.Calls calls;

		// Current hub deviceId
		private String currentDeviceId;

		// Voice mail number ; null if unknown
		private String voiceMailNumber = null;



		// Current contact
		private string currentContactId = "";
		private string currentContactJid = "";
		private string currentContactJidTel = "";

		// Available devices
		private Dictionary<string, HubDevice> devices = null;

		// Immediate Call Forward
		private List<HubCallForwardStatus> hubCallForwardStatusList = null;

		#region Public on events

		/// <summary>
		/// This event is raised when 'HubTelephony' status changed
		/// </summary>
		public event BooleanDelegate HubTelephonyStatusUpdated;

		/// <summary>
		/// Raised when current Hub device is updated
		/// </summary>
		public event HubDeviceDelegate CurrentHubDeviceUpdated;

		/// <summary>
		/// Raised when a hub device has updated (inService toggled)
		/// </summary>
		public event HubDeviceDelegate HubDeviceUpdated;

		/// <summary>
		/// Raised when available Hub devices are updated
		/// </summary>
		public event HubDevicesAvailableDelegate HubDevicesAvailableUpdated;

		/// <summary>
		/// Raised when CFW has been updated
		/// </summary>
		public event HubCallForwardStatusListDelegate HubCallForwardStatusListUpdated;


		#endregion Public on events


		#region Public API ========================================================================

		#region hubTelephonyStatus_operations

		/// <summary>
		/// Give the current HubTelephony status
		/// </summary>
		/// <returns></returns>
		public bool GetHubTelephonyStatus()
		{
			return currentHubTelephonyStatus;
		}

		/// <summary>
		/// Make a call - use current deviceId for callerLegDeviceId unless specified
		/// </summary>
		/// <param name="deviceId"></param>
		/// <param name="callerAutoAnswer"></param>
		/// <param name="anonymous"></param>
		/// <param name="calleeExtNumber"></param>
		/// <param name="calleePbxId"></param>
		/// <param name="calleeShortNumber"></param>
		/// <param name="calleeCountry"></param>
		/// <param name="dialPadCalleeNumber"></param>
		/// <returns></returns>
		public async Task<SdkResult<Call>> MakeCallAsync(String deviceId = null, bool callerAutoAnswer = false, bool anonymous = false, String calleeExtNumber = null, String calleePbxId = null, String calleeShortNumber = null, String calleeCountry = null, String dialPadCalleeNumber = null)
		{
			return await AskMakeCallAsync(deviceId, callerAutoAnswer, anonymous, calleeExtNumber, calleePbxId, calleeShortNumber, calleeCountry, dialPadCalleeNumber);
		}


		/// <summary>
		/// Make a call to the vocal mail server
		/// </summary>
		/// <param name="deviceId"></param>
		/// <param name="callerAutoAnswer"></param>
		/// <returns></returns>
		public async Task<SdkResult<Call>> MakeCallToMevoAsync(String deviceId = null, bool callerAutoAnswer = false)
		{
			if (String.IsNullOrEmpty(voiceMailNumber))
			{
				return new SdkResult<Call>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, new string[] { "No voice mail number knonwn", "MakeCallToMevoAsync" }));
			}

			return await AskMakeCallAsync(deviceId, callerAutoAnswer, false, voiceMailNumber, null, null, null, null);
		}


		private async Task<SdkResult<Call>> AskMakeCallAsync(String deviceId = null, bool callerAutoAnswer = false, bool anonymous = false, String calleeExtNumber = null, String calleePbxId = null, String calleeShortNumber = null, String calleeCountry = null, String dialPadCalleeNumber = null)
		{
			if (!currentHubTelephonyStatus)
			{
				return new SdkResult<Call>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.SERVICE_NOT_AVAILABLE, new string[] { "HubTelephony", "AskMakeCallAsync" }));
			}

			String url = "api/rainbow/voice/v1.0/calls";
			String method = "POST";

			var payload = new Dictionary<string, object> { { "callerAutoAnswer", callerAutoAnswer }, { "anonymous", anonymous } };

			// An empty or null deviceId falls back to the routed device, which stays empty until
			// routing has been read or after a reset.
			if (String.IsNullOrEmpty(deviceId))
				deviceId = currentDeviceId;

			payload.Add("deviceId", deviceId);

			// Any structured callee field (extension, short number, PBX id or country) makes the
			// request ignore dialPadCalleeNumber; the dial pad number is sent only when none of
			// them is set.
			bool needDialPadFuncion = true;

			if (!String.IsNullOrEmpty(calleeExtNumber))
			{
				payload.Add("calleeExtNumber", calleeExtNumber);
				needDialPadFuncion = false;
			}

			if (!String.IsNullOrEmpty(calleeShortNumber))
			{
				payload.Add("calleeShortNumber", calleeShortNumber);
				needDialPadFuncion = false;
			}

			if (!String.IsNullOrEmpty(calleePbxId))
			{
				payload.Add("calleePbxId", calleePbxId);
				needDialPadFuncion = false;
			}

			if (!String.IsNullOrEmpty(calleeCountry))
			{
				payload.Add("calleeCountry", calleeCountry);
				needDialPadFuncion = false;
			}

			if ((needDialPadFuncion) && (!String.IsNullOrEmpty(dialPadCalleeNumber)))
				payload.Add("dialPadCalleeNumber", dialPadCalleeNumber);

			String body = UtilJson.ToJson(payload);

			// 200 is the only status accepted as success.
			SdkResult<string> response = await Util.RestRequestAsync(application.HttpClient, url, method, body, null, "application/json", null, true, null, null, 200);

			if (response.Success)
			{
				JSONNode payloadToDecode = JSON.Parse(response.Data);

				var dataNode = payloadToDecode["data"];

				if ((dataNode != null) && (dataNode.IsObject))
				{
					// Only the call id is taken from the response; the call starts as DIALING with
					// this user as initiator, and later states come from other sources.
					Call newCall = Call.PbxCall(UtilJson.AsString(dataNode, "callId", ""));

					newCall.CallStatus = CallStatus.DIALING;
					newCall.IsInitiator = true;

					return new SdkResult<Call>(newCall);
				}

				return new SdkResult<Call>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, new string[] { "Cannot get call ID from response", "AskMakeCallAsync" }));
			}

			return new SdkResult<Call>(response.Result);

		}




		/// <summary>
		/// Send DTMF
		/// </summary>
		/// <param name="call"></param>
		/// <param name="digits"></param>
		/// <returns></returns>
		public async Task<SdkResult<bool>> SendDTMFAsync(Call call, String digits)
		{
			// POST /api/rainbow/voice/v1.0/calls/{{callId}}/senddtmf

			String url = "api/rainbow/voice/v1.0/calls/" + call.Id + "/senddtmf";
			String method = "POST";

			// Every in-call action addresses leg "L2" of the call.
			String legId = "L2";

			var payload = new Dictionary<string, object> {
				{ "legId", legId },
				{ "digits", digits }
			};

			String body = UtilJson.ToJson(payload);

			return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, method, body, null, "application/json", null, true, null, null, 200);
		}


		/// <summary>
		/// Clear the call
		/// </summary>
		/// <param name="call"></param>
		/// <returns></returns>
		public async Task<SdkResult<bool>> ReleaseCallAsync(Call call)
		{
			// POST /api/rainbow/voice/v1.0/calls/{{callId}}/release

			String url = "api/rainbow/voice/v1.0/calls/" + call.Id + "/release";
			String method = "POST";

			String legId = "L2";

			var payload = new Dictionary<string, object> { { "legId", legId } };

			String body = UtilJson.ToJson(payload);

			return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, method, body, null, "application/json", null, true, null, null, 200);
		}


		/// <summary>
		/// Answer an icomming call
		/// </summary>
		/// <param name="call"></param>
		/// <returns></returns>
		public async Task<SdkResult<bool>> AnswerCallAsync(Call call)
		{
			// POST /api/rainbow/voice/v1.0/calls/{{callId}}/answer

			String url = "api/rainbow/voice/v1.0/calls/" + call.Id + "/answer";
			String method = "POST";

			String legId = "L2";

			var payload = new Dictionary<string, object> { { "legId", legId } };

			String body = UtilJson.ToJson(payload);

			return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, method, body, null, "application/json", null, true, null, null, 200);
		}


		/// <summary>
		/// Blind transfer call to userId or resource (sip - external)
		/// </summary>
		/// <param name="call"></param>
		/// <param name="userId"></param>
		/// <param name="resource"></param>
		/// <returns></returns>
		public async Task<SdkResult<bool>> BlindTransferCallAsync(Call call, String userId, String resource)
		{
			// POST /api/rainbow/voice/v1.0/calls/{{callId}}/blind-transfer
			// Body = { "destination": { "userId" : "<userId>", "resource" : "<resource>" } }

			String url = "api/rainbow/voice/v1.0/calls/" + call.Id + "/blind-transfer";
			String method = "POST";

			var payload = new Dictionary<string, object> {
				{ "destination", new Dictionary<string, string> { {"userId", userId}, {"resource", resource} } }
			};

			String body = UtilJson.ToJson(payload);

			return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, method, body, null, "application/json", null, true, null, null, 200);
		}


		/// <summary>
		/// Blind transfer call to phone number (Deflect)
		/// </summary>
		/// <param name="call"></param>
		/// <param name="number"></param>
		/// <returns></returns>
		public async Task<SdkResult<bool>> BlindTransferCallAsync(Call call, String number)
		{
			// POST /api/rainbow/voice/v1.0/calls/{{callId}}/blind-transfer
			// Body = { "destination": "<phoneNumber>" }

			String url = "api/rainbow/voice/v1.0/calls/" + call.Id + "/blind-transfer";
			String method = "POST";

			var payload = new Dictionary<string, object> {
				{ "destination", number }
			};

			String body = UtilJson.ToJson(payload);

			return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, method, body, null, "application/json", null, true, null, null, 200);

		}


		/// <summary>
		/// Transfer call to remote leg of another call
		/// </summary>
		/// <param name="activeCall"></param>
		/// <param name="heldCall"></param>
		/// <returns></returns>
		public async Task<SdkResult<bool>> TransferCallAsync(Call activeCall, Call heldCall)
		{
			// POST /api/rainbow/voice/v1.0/calls/{{callId}}/deflect
			// Body = { "heldCallId" : "<heldCallId>" }

			String url = "api/rainbow/voice/v1.0/calls/" + activeCall.Id + "/deflect";
			String method = "POST";

			var payload = new Dictionary<string, object> {
				{ "heldCallId", heldCall.Id }
			};

			String body = UtilJson.ToJson(payload);

			return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, method, body, null, "application/json", null, true, null, null, 200);
		}


		/// <summary>
		/// Deflect call to phone number
		/// </summary>
		/// <param name="call"></param>
		/// <param name="number"></param>
		/// <returns></returns>
		public async Task<SdkResult<bool>> DeflectCallAsync(Call call, String number)
		{
			// POST /api/rainbow/voice/v1.0/calls/{{callId}}/deflect
			// Body = { "destination": "<phoneNumber>" }

			String url = "api/rainbow/voice/v1.0/calls/" + call.Id + "/deflect";
			String method = "POST";

			var payload = new Dictionary<string, object> {
				{ "destination", number }
			};

			String body = UtilJson.ToJson(payload);

			return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, method, body, null, "application/json", null, true, null, null, 200);
		}


		/// <summary>
		/// Toggle remote-held on remote leg
		/// </summary>
		/// <param name="call"></param>
		/// <returns></returns>
		public async Task<SdkResult<bool>> HoldCallAsync(Call call)
		{
			// POST /api/rainbow/voice/v1.0/calls/{{callId}}/hold

			String url = "api/rainbow/voice/v1.0/calls/" + call.Id + "/hold";
			String method = "POST";

			String legId = "L2";

			var payload = new Dictionary<string, object> { { "legId", legId } };

			String body = UtilJson.ToJson(payload);

			return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, method, body, null, "application/json", null, true, null, null, 200);
		}


		/// <summary>
		/// Retrieve a held call
		/// </summary>
		/// <param name="call"></param>
		/// <returns></returns>
		public async Task<SdkResult<bool>> RetrieveCallAsync(Call call)
		{
			// POST /api/rainbow/voice/v1.0/calls/{{callId}}/retrieve

			String url = "api/rainbow/voice/v1.0/calls/" + call.Id + "/retrieve";
			String method = "POST";

			String legId = "L2";

			var payload = new Dictionary<string, object> { { "legId", legId } };

			String body = UtilJson.ToJson(payload);

			return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, method, body, null, "application/json", null, true, null, null, 200);
		}


		#endregion hubTelephonyStatus_operations


		#region hubDevices_operations

		/// <summary>
		/// Give the list of all registered HubDevices
		/// </summary>
		/// <returns>A list of HubDevices (or null if no device available)</returns>
		public Dictionary<string, HubDevice> GetHubDevices()
		{
			return devices;
		}


		/// <summary>
		/// Give the current HubDevice
		/// </summary>
		/// <returns>(can be null)</returns>
		public HubDevice GetCurrentHubDevice()
		{
			return devices?.Values.FirstOrDefault(d => d.DeviceId == currentDeviceId);
		}


		/// <summary>
		/// Return the voice mail number (empty if voice mail is not allowed)
		/// </summary>
		/// <returns>null if unknown</returns>
		public string GetVoiceMailNumber()
		{
			return voiceMailNumber;
		}


		/// <summary>
		/// Set a specific hub device as the main one
		/// The current HubDevice must be part of the hubDevices list
		/// </summary>
		/// <param name="hubDevice"></param>
		/// <returns></returns>
		public async Task<SdkResult<bool>> SetCurrentHubDeviceAsync(HubDevice hubDevice)
		{
			if (hubDevice == null)
			{
				return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, new string[] { "hubDevice", "SetCurrentHubDeviceAsync" }));
			}

			String url = "api/rainbow/voice/v1.0/routing";
			String method = "PUT";

			// All known devices are sent as destinations along with the chosen current one; the
			// chosen device is not checked against that list.
			List<String> list = devices.Values.Select(d => d.DeviceId).ToList();

			var payload = new Dictionary<string, object> { { "currentDeviceId", hubDevice.DeviceId }, { "destinations", list } };

			String body = UtilJson.ToJson(payload);

			return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, method, body, null, "application/json", null, true, null, null, 200);
		}



		#endregion hubDevices_operations


		#region hubCallForward_operations

		/// <summary>
		/// Give current status of Hub call forward
		/// (null if CFW is not activated)
		/// </summary>
		/// <returns></returns>
		public List<HubCallForwardStatus> GetHubCallForwardStatusList()
		{
			return hubCallForwardStatusList;
		}


		/// <summary>
		/// Set immediate call forward on Hub
		/// </summary>
		/// <param name="activate"></param>
		/// <param name="destinationType"></param>
		/// <param name="number">(can be null)</param>
		/// <returns></returns>
		public async Task<SdkResult<bool>> SetHubImmediateCallForwardAsync(bool activate, String destinationType, String number = null)
		{
			return await SetHubCallForwardAsync("immediate", activate, destinationType, number);
		}


		/// <summary>
		/// Set call forward on busy on Hub
		/// </summary>
		/// <param name="activate"></param>
		/// <param name="destinationType"></param>
		/// <param name="number">(can be null)</param>
		/// <returns></returns>
		public async Task<SdkResult<bool>> SetHubOnBusyCallForwardAsync(bool activate, String destinationType, String number = null)
		{
			return await SetHubCallForwardAsync("busy", activate, destinationType, number);
		}


		/// <summary>
		/// Set call forward on no response on Hub
		/// </summary>
		/// <param name="activate"></param>
		/// <param name="destinationType"></param>
		/// <param name="number">(can be null)</param>
		/// <returns></returns>
		public async Task<SdkResult<bool>> SetHubOnNoReplyCallForwardAsync(bool activate, String destinationType, String number = null)
		{
			return await SetHubCallForwardAsync("noreply", activate, destinationType, number);

		}


		#endregion hubCallForward_operations
		#endregion Public API ========================================================================


		#region Internal API ========================================================================
		internal HubTelephony(Application application)
		{	
			log = LogFactory.CreateLogger<Rainbow.HubTelephony>(application.LoggerPrefix);
			this.application = application;
			this.xmpp = application.GetXmpp();

			contacts = this.application.GetContacts();
			calls = new Calls(application);

			// Hub device init
			devices = new Dictionary<string, HubDevice>();

			// CFW init
			hubCallForwardStatusList = new List<HubCallForwardStatus>();

			currentHubTelephonyStatus = false;

			// Register to Internal Voice Capability
			xmpp.InternalVoiceStatus += Xmpp_InternalVoiceStatus;

			// Register to all hub-telephony related XMPP event
			xmpp.HubTelephonyForwardUpdated += Xmpp_HubTelephonyForwardUpdated;
			xmpp.HubTelephonyRoutingUpdated += Xmpp_HubTelephonyRoutingUpdated;
			xmpp.HubTelephonyEvent += Xmpp_HubTelephonyEvent;
		}



		internal void ResetCache(bool restDisconnected, bool eventPipeDisconnected)
		{
			if (eventPipeDisconnected)
			{
				calls.Reset();
				// A lost event pipe clears calls, devices, forwards and the routed device, since
				// pushed updates may have been missed; a REST-only disconnect keeps the cache.
				currentDeviceId = "";
				devices.Clear();
				hubCallForwardStatusList.Clear();
			}
			log.LogDebug("[ResetCache]");
		}

		internal void SetCurrentContactId(string contactId)
		{
			currentContactId = contactId;
		}


		internal void SetCurrentContactJid(string contactJid)
		{
			currentContactJid = contactJid;
		}


		internal void SetCurrentContactJidTel(string contactJidTel)
		{
			currentContactJidTel = contactJidTel;
		}


		private async Task<SdkResult<bool>> SetHubCallForwardAsync(String type, bool activate, String destinationType, String number = null)
		{
			String url = "api/rainbow/voice/v1.0/forwards/" + type;
			String method = "PUT";


			var payload = new Dictionary<string, object> { { "activate", activate } };

			// The destination type and number are sent only when activating; a deactivation
			// carries just the flag.
			if (activate)
			{
				payload.Add("destinationType", destinationType);
				if (!String.IsNullOrEmpty(number))
					payload.Add("number", number);
			}

			// A no-reply forward always carries a delay of 20, even when it is being deactivated.
			if (type == "noreply") {
				payload.Add("noReplyDelay", 20);
			}

			String body = UtilJson.ToJson(payload);

			return await Util.RestRequestAsBooleanAsync(application.HttpClient, url, method, body, null, "application/json", null, true, null, null, 200);
		}




		/// <summary>
		/// Ask the list of all available HubDevices
		/// Then ask Snapshot linked with these HubDevices
		/// </summary>
		/// <returns></returns>
		internal async Task AskDevicesThenSnapshotAsync()
		{
			// The continuation only runs the snapshot when the device request completed normally;
			// a faulted or cancelled device request leaves the snapshot unasked and raises
			// nothing.
			await AskDevicesAsync().ContinueWith(async (task) => {
				if (task.Status == TaskStatus.RanToCompletion)
				{
					// A null "available" means the service was down, the feature disabled, or the
					// request or parse failed; in each of those cases no snapshot is asked.
					var (available, added, removed) = task.Result;
					if (available != null)
						await AskSnapshotAsync(available, added, removed);
				}
			}).Unwrap();
		}


		/// <summary>
		/// Ask the list of current Hub devices
		/// </summary>
		/// <returns>available, added, removed (null if error) </returns>
		internal async Task<(Dictionary<string, HubDevice> available, Dictionary<string, HubDevice> added, Dictionary<string, HubDevice> removed)> AskDevicesAsync()
		{
			if (!currentHubTelephonyStatus)
			{
				return (null, null, null);
			}

			if (!application.IsFeatureEnabled("USE_CLOUD_PBX"))
			{
				log.LogDebug("[AskDevicesAsync] CLOUD_PBX is NOT allowed");
				return (null, null, null);
			}

			String url = "api/rainbow/voice/v1.0/devices";
			String method = "GET";

			SdkResult<String> result = await Util.RestRequestAsync(application.HttpClient, url, method, null, null, "application/json", null, true, null, null, 200);

			// handle answer
			if (result.Success)
			{
				// Clear and refill happen under the lock on the same dictionary that the snapshot
				// and the XMPP handlers read, so the rebuild is seen as one step by those locked
				// readers.
				lock (devices)
				{
					// The old devices are copied out before Clear so that removed devices can
					// still be handed to listeners with their last known data.
					var oldDevices = devices.Values.ToList();
					var oldList = oldDevices.Select(d => d.DeviceId).ToList();
					List<string> deviceIdListAdded = new List<string>();
					List<string> deviceIdListRemoved = new List<string>();

					// The cache is emptied before parsing; if the body is not a JSON array,
					// devices stays empty and (null, null, null) is returned.
					devices.Clear();

					JSONNode payloadToDecode = JSON.Parse(result.Data);

					if ((payloadToDecode != null) && (payloadToDecode.IsArray))
					{
						foreach (var item in payloadToDecode)
						{
							HubDevice someDevice = HubDevice.FromJson(item.Value);
							if (someDevice != null)
							{
								// Keyed by DeviceId, so a duplicate id in the response keeps the
								// last entry.
								devices[someDevice.DeviceId] = someDevice;
							}
						}

						var newList = devices.Values.ToList().Select(d => d.DeviceId).ToList();

						// Added means ids in the new list but not the old one; for example old {A,
						// B} and new {B, C} give added {C} and removed {A}.
						deviceIdListAdded = devices.Values.Where(d => newList.Except(oldList).ToList().Contains(d.DeviceId)).ToList().Select(d => d.DeviceId).ToList();
						deviceIdListRemoved = oldList.Except(newList).ToList();

						var added = devices.Values.Where(d => deviceIdListAdded.Contains(d.DeviceId));
						var removed = oldDevices.Where(d => deviceIdListRemoved.Contains(d.DeviceId));

						// Build dictionaries
						var addedDict = new Dictionary<string, HubDevice>();
						foreach (var device in added)
						{
							addedDict[device.DeviceId] = device;
						}
						var removedDict = new Dictionary<string, HubDevice>();
						foreach (var device in removed)
						{
							removedDict[device.DeviceId] = device;
						}

						// The live devices dictionary is returned, not a copy, so the snapshot
						// step updates the same objects that callers of GetHubDevices see.
						return (devices, addedDict, removedDict);
					}
				}
			}
			else
			{
				log.LogInformation("[AskDevicesAsync] Cannot get info - SdkError:[{SdkError}]", result.Result);
			}

			return (null, null, null);
		}




		/// <summary>
		/// Ask the list of current Hub device INSERVICE info
		/// </summary>
		/// <returns></returns>
		internal async Task AskSnapshotAsync(Dictionary<string, HubDevice> available, Dictionary<string, HubDevice> added, Dictionary<string, HubDevice> removed)
		{
			// With no available device there is nothing to match, so no snapshot request is sent
			// and no event is raised.
			if (available == null || available.Count == 0)
			{
				return;
			}

			String url = "api/rainbow/voice/v1.0/snapshot";
			String method = "GET";

			SdkResult<String> result = await Util.RestRequestAsync(application.HttpClient, url, method, null, null, "application/json", null, true, null, null, 200);

			/*
			{ "errorDetails": "",
				  "errorDetailsCode": 0,
				  "errorMsg": "",
				  "data": {"state":"online","time":"2019-11-13 14:26:17.139 +0000 UTC",
							"devices":[
										{"deviceId":"VCS_TBL_b68ac1ff_0100_11e9_b2b2_0a0027000001",
										  "state":""},
										{"deviceId":"VCS_TBL_5eadcc78_00dc_11e9_b2b2_0a0027000001",
										  "state":""}
										]
						}
				   }
				*/

			// handle answer
			if (result.Success)
			{
				JSONNode payloadToDecode = JSON.Parse(result.Data);

				var data = payloadToDecode["data"];
				if ((data != null) && (data.IsObject))
				{
					var devicesNode = data["devices"];
					if ((devicesNode != null) && (devicesNode.IsArray))
					{
						lock(devices)
						{
							foreach (KeyValuePair<string, JSONNode> aDico in devicesNode)
							{
								var aNode = (JSONNode)aDico.Value;
								string deviceId = UtilJson.AsString(aNode, "deviceId", "");
								string state = UtilJson.AsString(aNode, "state", "");

								HubDevice aDevice;
								// Devices reported by the snapshot but absent from the device list
								// are ignored; state is only applied to known devices.
								if (available.TryGetValue(deviceId, out aDevice))
								{
									// update available
									if (state == "inService")
									{
										aDevice.InService = true;
									}
									else if (state == "outOfService")
									{
										aDevice.InService = false;
									}
									else
									{
										aDevice.InService = null;
									}
									available[deviceId] = aDevice;

									// update added if device is still there
									if (added.ContainsKey(deviceId))
									{
										added[deviceId] = aDevice;
									}

									// update hub devices none removed
									devices = available;
								}
							}
						}

						// fire event
						if (added.Count > 0 || removed.Count > 0)
						{
							Util.RaiseEvent(() => HubDevicesAvailableUpdated, application, available, added, removed);
						}
					}
				}
			}
			else
			{
				log.LogInformation("[AskSnapshotAsync] Cannot get info - SdkError:[{SdkError}]", result.Result);
			}
		}


		/// <summary>
		/// Ask for all call forward status
		/// </summary>
		/// <returns></returns>
		internal async Task AskCallForwardStatusAsync()
		{
			if (!currentHubTelephonyStatus)
			{
				return;
			}

			if (!application.IsFeatureEnabled("USE_CLOUD_PBX"))
			{
				log.LogDebug("[AskCallForwardStatusAsync] CLOUD_PBX is NOT allowed");
				return;
			}

			String url = "api/rainbow/voice/v1.0/forwards";
			String method = "GET";

			SdkResult<String> result = await Util.RestRequestAsync(application.HttpClient, url, method, null, null, "application/json", null, true, null, null, 200);

			// handle answer
			if (result.Success)
			{
				// The list is rebuilt in place, so a reference obtained earlier from
				// GetHubCallForwardStatusList sees the new content.
				if (hubCallForwardStatusList == null)
					hubCallForwardStatusList = new List<HubCallForwardStatus>();

				hubCallForwardStatusList.Clear();

				JSONNode payloadToDecode = JSON.Parse(result.Data);

				var data = payloadToDecode["data"];

				if ((data != null) && (data.IsArray))
				{
					foreach (var item in data)
					{
						HubCallForwardStatus hubCallForwardStatus = HubCallForwardStatus.FromJson(item.Value);
						if (hubCallForwardStatus != null)
							hubCallForwardStatusList.Add(hubCallForwardStatus);
					}

					// No event is raised when the server returns an empty list, so listeners keep
					// the previous forward state even though the cached list is now empty.
					if (hubCallForwardStatusList.Count > 0)
						Util.RaiseEvent(() => HubCallForwardStatusListUpdated, application, hubCallForwardStatusList);
				}
			}
			else
			{
				log.LogInformation("[AskCallForwardStatusAsync] Cannot get info - SdkError:[{SdkError}]", result.Result);
			}
		}


		/// <summary>
		/// Ask for the current routing (current device)
		/// </summary>
		/// <returns></returns>
		internal async Task AskRoutingAsync()
		{
			if (!currentHubTelephonyStatus)
			{
				return;
			}

			if (!application.IsFeatureEnabled("USE_CLOUD_PBX"))
			{
				log.LogDebug("[AskRoutingAsync] CLOUD_PBX is NOT allowed");
				return;
			}

			//GET /api/rainbow/voice/v1.0/routing

			String url = "api/rainbow/voice/v1.0/routing";
			String method = "GET";

			SdkResult<String> result = await Util.RestRequestAsync(application.HttpClient, url, method, null, null, "application/json", null, true, null, null, 200);

			// handle answer
			if (result.Success)
			{
				JSONNode payloadToDecode = JSON.Parse(result.Data);

				// response value
				var data = payloadToDecode["data"];
				if ((data != null) && (data.IsObject))
				{
					// currentDeviceId
					var newDeviceId = data["currentDeviceId"];
					// The event fires only when the routed device id actually changes, and only if
					// that id matches a device already in the cache.
					if (currentDeviceId != newDeviceId)
					{
						currentDeviceId = newDeviceId;

						// update hub device
						var device = GetCurrentHubDevice();
						if (device != null)
						{
							Util.RaiseEvent(() => CurrentHubDeviceUpdated, application, device);
						}
					}
				}
			}
			else
			{
				log.LogInformation("[AskCallForwardStatusAsync] Cannot get info - SdkError:[{SdkError}]", result.Result);
			}
		}
		#endregion Internal API ========================================================================


		#region Private XMPP automatic processing ========================================================================

		private async void Xmpp_InternalVoiceStatus(bool enabled)
		{
			// Both the restriction and the feature must be on, or the status never changes and
			// every call request is refused as unavailable.
			if (!application.Restrictions.UseHubTelephony)
			{
				log.LogWarning("[Xmpp_InternalVoiceStatus] UseHubTelephony restriction is NOT set");
				return;
			}

			if (!application.IsFeatureEnabled("USE_CLOUD_PBX"))
			{
				log.LogWarning("[Xmpp_InternalVoiceStatus] CLOUD_PBX feature is NOT allowed");
				return;
			}

			// A repeated notification with the same value does nothing, so device, forward and
			// routing requests are sent once per transition.
			if (enabled != currentHubTelephonyStatus)
			{
				currentHubTelephonyStatus = enabled;

				if (enabled)
				{
					// look for VM PhoneNumber
					Contact currentContact = contacts.GetCurrentContact();

					// The first system phone number that has both a PbxId and a voice mail number
					// wins. With no phone numbers at all the number becomes empty, which
					// MakeCallToMevoAsync rejects just like unknown.
					if (currentContact.PhoneNumbers?.Count > 0)
					{
						// iterate over our PhoneNumbers
						foreach (PhoneNumber aPhoneNumber in currentContact.PhoneNumbers)
						{
							// from System?
							if (aPhoneNumber.IsFromSystem)
							{
								if (!string.IsNullOrEmpty(aPhoneNumber.PbxId))
								{
									if (!string.IsNullOrEmpty(aPhoneNumber.VoiceMailNumber))
									{
										voiceMailNumber = aPhoneNumber.VoiceMailNumber;
										break;
									}
								}
							}
						}
					}
					else
					{
						voiceMailNumber = "";
					}

					// Ask devices, snapshot, call forward status and routing
					try
					{
						// Devices and snapshot run alongside the call forward request; routing
						// waits for both because GetCurrentHubDevice can only find the routed
						// device once the devices dictionary has been refilled.
						var devicesAndSnapshotTask = AskDevicesThenSnapshotAsync();
						var cfwTask = AskCallForwardStatusAsync();
						await Task.WhenAll(devicesAndSnapshotTask, cfwTask);
						var routingTask = AskRoutingAsync();
						await Task.WhenAll(routingTask);
					}
					catch (Exception exc)
					{
						log.LogInformation("[Xmpp_InternalVoiceStatus] Exception:{Exception}", Util.SerializeException(exc)); 
					}
				}


				// The status event is raised after the initial requests finish, so listeners can
				// read devices, forwards and routing straight away.
				log.LogInformation("[Xmpp_InternalVoiceStatus] Voice/Hub service is [{0}]", (currentHubTelephonyStatus ? "ENABLED" : "DISABLED"));
					Util.RaiseEvent(() => HubTelephonyStatusUpdated, application, currentHubTelephonyStatus);
			}
		}


		/// <summary xmlns="http://telephony.rainbow.com/xmpp/device">
		/// Update at runtime one of the devices in the HubTelephony.devices and fire HubDeviceUpdated events
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Xmpp_HubTelephonyEvent(object sender, XmlElementEventArgs e)
		{
			try
			{
				// hub event received
				if (e != null)
				{
					var node = e.XmlElement;

					// can be null
					var deviceNode = node["device"];
					if (deviceNode != null)
					{
						string deviceId = deviceNode.GetAttribute("deviceId");
						string state = deviceNode.GetAttribute("state");

						HubDevice device;
						bool known;
						// Read and update under the devices lock, as the rebuild in AskDevicesAsync;
						// the event and the reload run after it, as in AskSnapshotAsync.
						lock (devices)
						{
							known = devices.TryGetValue(deviceId, out device);
							if (known)
							{
								if (state == "inService")
								{
									device.InService = true;
								}
								else if (state == "outOfService")
								{
									device.InService = false;
								}
								else
								{
									device.InService = null;
								}
								devices[deviceId] = device;
							}
						}
						// An unknown device id triggers a full reload of devices and snapshot
						// instead of a local update; that reload is not awaited.
						if (known)
						{
							Util.RaiseEvent(() => HubDeviceUpdated, application, device);
						}
						else
						{
							AskDevicesThenSnapshotAsync();
						}
					}
				}
			}
			catch (Exception)
			{ 

			}
		}


		private void Xmpp_HubTelephonyRoutingUpdated(object sender, XmlElementEventArgs e)
		{
			// Ask Routing
			AskRoutingAsync();
		}


		private void Xmpp_HubTelephonyForwardUpdated(object sender, XmlElementEventArgs e)
		{
			// Ask full call forward status
			AskCallForwardStatusAsync();
		}

		#endregion Private XMPP automatic processing
	}
}
