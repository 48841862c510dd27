/*
 * Provides a fixed catalogue of Udon events, each with an ordered list of named, typed parameters,
 * and answers lookups against it by exact, case-sensitive name. The catalogue is written once as
 * an array of UdonEvent values built through CreateEventData. The static constructor then indexes
 * that same array into an ordinal dictionary, so lookup by name and listing in order draw on the
 * same entries. TryGetEvent reads the dictionary, Events hands out the array in its written order,
 * and IsLifecycleMessage checks a separate set of Unity message names that shares no storage with
 * the other two. Within this class nothing adds to or removes from these collections after type
 * initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Activation
{
    /// <summary>
    /// Static, so the tables are built once per application domain, on first use of any member. If
    /// that build throws, for example on a duplicate event name, the runtime reports a
    /// TypeInitializationException on that access and on every later access to the class, not just
    /// the first.
    /// </summary>
    internal static class EventRegistry
    {
        /// <summary>
        /// Name-to-event index over _udonEvents, assigned only in the static constructor. C# runs
        /// static field initializers in textual order before the static constructor body, so
        /// _udonEvents is already filled when the index is built. An initializer for this field
        /// placed above _udonEvents would instead see a null list and make ToDictionary throw
        /// ArgumentNullException.
        /// </summary>
        private static readonly Dictionary<string, UdonEvent> _events;
        /// <summary>
        /// Unity message names checked by IsLifecycleMessage. Matching is ordinal, so case and
        /// spacing must be exact: "onEnable" or "Start " is not found. Every name here also has an
        /// entry in _udonEvents, but not the other way round. The 2D physics callbacks,
        /// PostLateUpdate and events such as Interact or OnPlayerJoined are in the catalogue only.
        /// Adding a name here does not make it resolvable through TryGetEvent.
        /// </summary>
        private static readonly HashSet<string> _lifecycleMessages = new HashSet<string>(StringComparer.Ordinal){
            // Unity Events
            "Start", "Update", "LateUpdate", "FixedUpdate", "OnEnable", "OnDisable", "OnDestroy", 
            "OnTriggerEnter", "OnTriggerExit", "OnTriggerStay", "OnCollisionEnter", "OnCollisionExit", "OnCollisionStay", 
            "OnControllerColliderHit", "OnJointBreak", "OnParticleCollision", "OnParticleTrigger",
            "OnMouseDown", "OnMouseDrag", "OnMouseEnter", "OnMouseExit", "OnMouseOver", "OnMouseUp", "OnMouseUpAsButton",
            "OnBecameVisible", "OnBecameInvisible",
            "OnAnimatorIK", "OnAnimatorMove", "OnPreCull", "OnPreRender", "OnPostRender", "OnRenderImage", "OnRenderObject", "OnWillRenderObject",
            "OnTransformChildrenChanged", "OnTransformParentChanged"
        };

        /// <summary>
        /// The catalogue in written order, which is also the order Events returns. Entries are
        /// sorted by ordinal name comparison, so uppercase sorts before lowercase and
        /// OnVRCQualitySettingsChanged comes before OnVariableChange, though no code here depends
        /// on that order. Parameter names are the event name with its first letter lowered plus a
        /// suffix, for example InputJump giving inputJumpBoolValue and inputJumpArgs. Type strings
        /// are run-together names such as SystemInt32 or VRCSDKBaseVRCPlayerApi. OnDeserialization
        /// and OnPostSerialization pass through Mark before being stored, so what is listed for
        /// them is Mark's result. Every name must stay unique or the static constructor throws.
        /// </summary>
        private static readonly IReadOnlyList<UdonEvent> _udonEvents = new[]
        {
            CreateEventData("FixedUpdate"),
            CreateEventData("InputDrop",
                ("inputDropBoolValue", "SystemBoolean"),
                ("inputDropArgs", "VRCUdonCommonUdonInputEventArgs")
            ),
            CreateEventData("InputGrab",
                ("inputGrabBoolValue", "SystemBoolean"),
                ("inputGrabArgs", "VRCUdonCommonUdonInputEventArgs")
            ),
            CreateEventData("InputJump",
                ("inputJumpBoolValue", "SystemBoolean"),
                ("inputJumpArgs", "VRCUdonCommonUdonInputEventArgs")
            ),
            CreateEventData("InputLookHorizontal",
                ("inputLookHorizontalFloatValue", "SystemSingle"),
                ("inputLookHorizontalArgs", "VRCUdonCommonUdonInputEventArgs")
            ),
            CreateEventData("InputLookVertical",
                ("inputLookVerticalFloatValue", "SystemSingle"),
                ("inputLookVerticalArgs", "VRCUdonCommonUdonInputEventArgs")
            ),
            CreateEventData("InputMoveHorizontal",
                ("inputMoveHorizontalFloatValue", "SystemSingle"),
                ("inputMoveHorizontalArgs", "VRCUdonCommonUdonInputEventArgs")
            ),
            CreateEventData("InputMoveVertical",
                ("inputMoveVerticalFloatValue", "SystemSingle"),
                ("inputMoveVerticalArgs", "VRCUdonCommonUdonInputEventArgs")
            ),
            CreateEventData("InputUse",
                ("inputUseBoolValue", "SystemBoolean"),
                ("inputUseArgs", "VRCUdonCommonUdonInputEventArgs")
            ),
            CreateEventData("Interact"),
            CreateEventData("LateUpdate"),
            CreateEventData("MidiControlChange",
                ("midiControlChangeChannel", "SystemInt32"),
                ("midiControlChangeNumber", "SystemInt32"),
                ("midiControlChangeValue", "SystemInt32")
            ),
            CreateEventData("MidiNoteOff",
                ("midiNoteOffChannel", "SystemInt32"),
                ("midiNoteOffNumber", "SystemInt32"),
                ("midiNoteOffVelocity", "SystemInt32")
            ),
            CreateEventData("MidiNoteOn",
                ("midiNoteOnChannel", "SystemInt32"),
                ("midiNoteOnNumber", "SystemInt32"),
                ("midiNoteOnVelocity", "SystemInt32")
            ),
            CreateEventData("OnAnimatorIK",
                ("onAnimatorIKLayerIndex", "SystemInt32")
            ),
            CreateEventData("OnAnimatorMove"),
            CreateEventData("OnAsyncGpuReadbackComplete",
                ("onAsyncGpuReadbackCompleteRequest", "VRCSDK3RenderingVRCAsyncGPUReadbackRequest")
            ),
            CreateEventData("OnAvatarChanged",
                ("onAvatarChangedPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnAvatarEyeHeightChanged",
                ("onAvatarEyeHeightChangedPlayer", "VRCSDKBaseVRCPlayerApi"),
                ("onAvatarEyeHeightChangedPrevEyeHeightAsMeters", "SystemSingle")
            ),
            CreateEventData("OnBecameInvisible"),
            CreateEventData("OnBecameVisible"),
            CreateEventData("OnCollisionEnter",
                ("onCollisionEnterOther", "UnityEngineCollision")
            ),
            CreateEventData("OnCollisionEnter2D",
                ("onCollisionEnter2DOther", "UnityEngineCollision2D")
            ),
            CreateEventData("OnCollisionExit",
                ("onCollisionExitOther", "UnityEngineCollision")
            ),
            CreateEventData("OnCollisionExit2D",
                ("onCollisionExit2DOther", "UnityEngineCollision2D")
            ),
            CreateEventData("OnCollisionStay",
                ("onCollisionStayOther", "UnityEngineCollision")
            ),
            CreateEventData("OnCollisionStay2D",
                ("onCollisionStay2DOther", "UnityEngineCollision2D")
            ),
            CreateEventData("OnContactEnter",
                ("onContactEnterContactInfo", "VRCDynamicsContactEnterInfo")
            ),
            CreateEventData("OnContactExit",
                ("onContactExitContactInfo", "VRCDynamicsContactExitInfo")
            ),
            CreateEventData("OnControllerColliderHit",
                ("onControllerColliderHitHit", "UnityEngineControllerColliderHit")
            ),
            CreateEventData("OnControllerColliderHitPlayer",
                ("onControllerColliderHitPlayerHit", "VRCSDK3ControllerColliderPlayerHit")
            ),
            CreateEventData("OnDeserialization",
                ("onDeserializationResult", "VRCUdonCommonDeserializationResult")
            ).Mark(),
            CreateEventData("OnDestroy"),
            CreateEventData("OnDisable"),
            CreateEventData("OnDroneTriggerEnter",
                ("onDroneTriggerEnterDrone", "VRCSDKBaseVRCDroneApi")
            ),
            CreateEventData("OnDroneTriggerExit",
                ("onDroneTriggerExitDrone", "VRCSDKBaseVRCDroneApi")
            ),
            CreateEventData("OnDroneTriggerStay",
                ("onDroneTriggerStayDrone", "VRCSDKBaseVRCDroneApi")
            ),
            CreateEventData("OnDrop"),
            CreateEventData("OnEnable"),
            CreateEventData("OnImageLoadError",
                ("onImageLoadErrorIVRCImageDownload", "VRCSDK3ImageIVRCImageDownload")
            ),
            CreateEventData("OnImageLoadSuccess",
                ("onImageLoadSuccessIVRCImageDownload", "VRCSDK3ImageIVRCImageDownload")
            ),
            CreateEventData("OnInputMethodChanged",
                ("onInputMethodChangedInputMethod", "VRCSDKBaseVRCInputMethod")
            ),
            CreateEventData("OnJointBreak",
                ("onJointBreakBreakForce", "SystemSingle")
            ),
            CreateEventData("OnJointBreak2D",
                ("onJointBreak2DBrokenJoint", "UnityEngineJoint2D")
            ),
            CreateEventData("OnLanguageChanged",
                ("onLanguageChangedLanguage", "SystemString")
            ),
            CreateEventData("OnListAvailableProducts",
                ("onListAvailableProductsResult", "VRCEconomyIProductArray")
            ),
            CreateEventData("OnListProductOwners",
                ("onListProductOwnersResult", "VRCEconomyIProduct"),
                ("onListProductOwnersOwners", "SystemStringArray")
            ),
            CreateEventData("OnListPurchases",
                ("onListPurchasesResult", "VRCEconomyIProductArray"),
                ("onListPurchasesPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnMasterTransferred",
                ("onMasterTransferredNewMaster", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnMouseDown"),
            CreateEventData("OnMouseDrag"),
            CreateEventData("OnMouseEnter"),
            CreateEventData("OnMouseExit"),
            CreateEventData("OnMouseOver"),
            CreateEventData("OnMouseUp"),
            CreateEventData("OnMouseUpAsButton"),
            CreateEventData("OnOwnershipRequest",
                ("onOwnershipRequestRequester", "VRCSDKBaseVRCPlayerApi"),
                ("onOwnershipRequestNewOwner", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnOwnershipTransferred",
                ("onOwnershipTransferredPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnParticleCollision",
                ("onParticleCollisionOther", "UnityEngineGameObject")
            ),
            CreateEventData("OnParticleTrigger"),
            CreateEventData("OnPersistenceUsageUpdated"),
            CreateEventData("OnPhysBoneGrabbed",
                ("onPhysBoneGrabbedPhysBoneInfo", "VRCDynamicsPhysBoneGrabbedInfo")
            ),
            CreateEventData("OnPhysBonePosed",
                ("onPhysBonePosedPhysBoneInfo", "VRCDynamicsPhysBonePosedInfo")
            ),
            CreateEventData("OnPhysBoneReleased",
                ("onPhysBoneReleasedPhysBoneInfo", "VRCDynamicsPhysBoneReleasedInfo")
            ),
            CreateEventData("OnPhysBoneUnPosed",
                ("onPhysBoneUnPosedPhysBoneInfo", "VRCDynamicsPhysBoneUnPosedInfo")
            ),
            CreateEventData("OnPickup"),
            CreateEventData("OnPickupUseDown"),
            CreateEventData("OnPickupUseUp"),
            CreateEventData("OnPlayerCollisionEnter",
                ("onPlayerCollisionEnterPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPlayerCollisionExit",
                ("onPlayerCollisionExitPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPlayerCollisionStay",
                ("onPlayerCollisionStayPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPlayerDataStorageExceeded",
                ("onPlayerDataStorageExceededPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPlayerDataStorageWarning",
                ("onPlayerDataStorageWarningPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPlayerDataUpdated",
                ("onPlayerDataUpdatedPlayer", "VRCSDKBaseVRCPlayerApi"),
                ("onPlayerDataUpdatedInfos", "VRCSDK3PersistencePlayerDataInfoArray")
            ),
            CreateEventData("OnPlayerJoined",
                ("onPlayerJoinedPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPlayerLeft",
                ("onPlayerLeftPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPlayerObjectStorageExceeded",
                ("onPlayerObjectStorageExceededPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPlayerObjectStorageWarning",
                ("onPlayerObjectStorageWarningPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPlayerParticleCollision",
                ("onPlayerParticleCollisionPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPlayerRespawn",
                ("onPlayerRespawnPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPlayerRestored",
                ("onPlayerRestoredPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPlayerSuspendChanged",
                ("onPlayerSuspendChangedPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPlayerTriggerEnter",
                ("onPlayerTriggerEnterPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPlayerTriggerExit",
                ("onPlayerTriggerExitPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPlayerTriggerStay",
                ("onPlayerTriggerStayPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPostRender"),
            CreateEventData("OnPostSerialization",
                ("onPostSerializationResult", "VRCUdonCommonSerializationResult")
            ).Mark(),
            CreateEventData("OnPreCull"),
            CreateEventData("OnPreRender"),
            CreateEventData("OnPreSerialization"),
            CreateEventData("OnProductEvent",
                ("onProductEventResult", "VRCEconomyIProduct"),
                ("onProductEventPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPurchaseConfirmed",
                ("onPurchaseConfirmedResult", "VRCEconomyIProduct"),
                ("onPurchaseConfirmedPlayer", "VRCSDKBaseVRCPlayerApi"),
                ("onPurchaseConfirmedPurchasedNow", "SystemBoolean")
            ),
            CreateEventData("OnPurchaseConfirmedMultiple",
                ("onPurchaseConfirmedMultipleResult", "VRCEconomyIProduct"),
                ("onPurchaseConfirmedMultiplePlayer", "VRCSDKBaseVRCPlayerApi"),
                ("onPurchaseConfirmedMultiplePurchasedNow", "SystemBoolean"),
                ("onPurchaseConfirmedMultipleQuantity", "SystemInt32")
            ),
            CreateEventData("OnPurchaseExpired",
                ("onPurchaseExpiredResult", "VRCEconomyIProduct"),
                ("onPurchaseExpiredPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnPurchasesLoaded",
                ("onPurchasesLoadedResult", "VRCEconomyIProductArray"),
                ("onPurchasesLoadedPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnRenderImage",
                ("onRenderImageSrc", "UnityEngineRenderTexture"),
                ("onRenderImageDest", "UnityEngineRenderTexture")
            ),
            CreateEventData("OnRenderObject"),
            CreateEventData("OnScreenUpdate",
                ("onScreenUpdateData", "VRCSDK3PlatformScreenUpdateData")
            ),
            CreateEventData("OnSpawn"),
            CreateEventData("OnStationEntered",
                ("onStationEnteredPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnStationExited",
                ("onStationExitedPlayer", "VRCSDKBaseVRCPlayerApi")
            ),
            CreateEventData("OnStringLoadError",
                ("onStringLoadErrorIVRCStringDownload", "VRCSDK3StringLoadingIVRCStringDownload")
            ),
            CreateEventData("OnStringLoadSuccess",
                ("onStringLoadSuccessIVRCStringDownload", "VRCSDK3StringLoadingIVRCStringDownload")
            ),
            CreateEventData("OnTransformChildrenChanged"),
            CreateEventData("OnTransformParentChanged"),
            CreateEventData("OnTriggerEnter",
                ("onTriggerEnterOther", "UnityEngineCollider")
            ),
            CreateEventData("OnTriggerEnter2D",
                ("onTriggerEnter2DOther", "UnityEngineCollider2D")
            ),
            CreateEventData("OnTriggerExit",
                ("onTriggerExitOther", "UnityEngineCollider")
            ),
            CreateEventData("OnTriggerExit2D",
                ("onTriggerExit2DOther", "UnityEngineCollider2D")
            ),
            CreateEventData("OnTriggerStay",
                ("onTriggerStayOther", "UnityEngineCollider")
            ),
            CreateEventData("OnTriggerStay2D",
                ("onTriggerStay2DOther", "UnityEngineCollider2D")
            ),
            CreateEventData("OnVRCCameraSettingsChanged",
                ("onVRCCameraSettingsChangedCamera", "VRCSDK3RenderingVRCCameraSettings")
            ),
            CreateEventData("OnVRCPlusMassGift",
                ("onVRCPlusMassGiftGifter", "VRCSDKBaseVRCPlayerApi"),
                ("onVRCPlusMassGiftNumGifts", "SystemInt32")
            ),
            CreateEventData("OnVRCQualitySettingsChanged"),
            CreateEventData("OnVariableChange",
                ("onVariableChangeNewValue", "SystemObject"),
                ("onVariableChangeOldValue", "SystemObject")
            ),
            CreateEventData("OnVideoEnd"),
            CreateEventData("OnVideoError",
                ("onVideoErrorVideoError", "VRCSDK3ComponentsVideoVideoError")
            ),
            CreateEventData("OnVideoLoop"),
            CreateEventData("OnVideoPause"),
            CreateEventData("OnVideoPlay"),
            CreateEventData("OnVideoReady"),
            CreateEventData("OnVideoStart"),
            CreateEventData("OnWillRenderObject"),
            CreateEventData("PostLateUpdate"),
            CreateEventData("Start"),
            CreateEventData("Update")
        };

        /// <summary>
        /// Keys come from each entry's Name, so an event is reachable only under the exact name it
        /// was created with. A null Name would make ToDictionary throw ArgumentNullException during
        /// type initialization, just as a duplicate makes it throw ArgumentException.
        /// </summary>
        static EventRegistry()
        {
            // ToDictionary throws ArgumentException if two entries share a name. The comparer is
            // ordinal, matching _lifecycleMessages, so both lookups treat case the same way.
            _events = _udonEvents.ToDictionary(o => o.Name, StringComparer.Ordinal);
        }

        /// <summary>
        /// Looks up one event by exact name and returns whether it was found. When it is found,
        /// value is the stored UdonEvent, the same instance listed by Events. Otherwise the result
        /// is false and value is left at its default. For example, "OnPlayerJoined" yields the
        /// entry with a single onPlayerJoinedPlayer parameter of type VRCSDKBaseVRCPlayerApi.
        /// "onPlayerJoined" returns false because the ordinal comparer does not ignore case.
        /// </summary>
        public static bool TryGetEvent(string key, out UdonEvent value)
        {
            // Dictionary.TryGetValue throws ArgumentNullException for a null key, so null is
            // replaced before the lookup. No catalogue entry has an empty name, so a null key
            // simply returns false instead of throwing.
            return _events.TryGetValue(key ?? string.Empty, out value);
        }

        /// <summary>
        /// Exposes the same array the dictionary was built from, typed as a read-only list, in
        /// declaration order. Callers that need every event, or need to walk them in sorted order,
        /// use this; callers that need one event by name should use TryGetEvent instead of
        /// searching the list.
        /// </summary>
        public static IReadOnlyList<UdonEvent> Events => _udonEvents;

        /// <summary>
        /// Ordinal membership test against _lifecycleMessages only, independent of the event
        /// catalogue. So "Start" passes both this check and TryGetEvent. "OnTriggerEnter2D" is
        /// found by TryGetEvent but returns false here. "OnPlayerJoined" likewise is an event but
        /// not a lifecycle message.
        /// </summary>
        public static bool IsLifecycleMessage(string name) => _lifecycleMessages.Contains(name);

        /// <summary>
        /// Builds one catalogue entry from an event name and its (name, type) pairs. The params
        /// array lets an entry list zero or more pairs. With none, as in
        /// CreateEventData("Interact"), the event gets an empty parameter array rather than null.
        /// The pairs keep the order written, so the first pair becomes the first parameter. It is
        /// called from the _udonEvents initializer, which works because it reads no static state
        /// that might not yet be set.
        /// </summary>
        private static UdonEvent CreateEventData(string eventName, params (string Name, string Type)[] parameters)
        {
            // Select and ToArray copy the pairs into a new UdonParameter array built from each
            // tuple's Name and Type. The event therefore does not hold the params array passed in,
            // and each call produces its own parameter array.
            return new UdonEvent(eventName, parameters.Select(entry => new UdonParameter(entry.Name, entry.Type)).ToArray());
        }
    }
}
