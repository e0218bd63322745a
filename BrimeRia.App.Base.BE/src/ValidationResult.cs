using System;
using System.Runtime.Serialization;

namespace BrimeRia.App.Base.BE
{
    /// <summary>
    /// ValidationResult represents the violation of rules that can found in the validator classes
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true, Name = @"VR")]
    public class ValidationResult : BusinessEntityBase<string>
    {
        /// <summary>
        /// Serialized as "E". With EmitDefaultValue false, a null Entity is left out of the payload
        /// entirely. The one-letter member names are part of the wire contract, so renaming any of
        /// them breaks exchange with existing peers.
        /// </summary>
        [DataMemberAttribute(Name = "E", EmitDefaultValue = false)]
        public object Entity { get; set; }

        /// <summary>
        /// Serialized as "T". Info is 0, the enum default, so with EmitDefaultValue false an Info
        /// result is never written. A reader gets Info back only because a missing member keeps its
        /// default value.
        /// </summary>
        [DataMemberAttribute(Name = "T", EmitDefaultValue = false)]
        public ValidationResultType ResultType { get; set; }
        
        /// <summary>
        /// Serialized as "M". A null Message is omitted from the payload. It holds the formatted
        /// text for the code in ID, with that code's {0}, {1}, ... placeholders already filled in.
        /// </summary>
        [DataMemberAttribute(Name = "M", EmitDefaultValue = false)]
        public string Message { get; set; }

        /// <summary>
        /// Renders all four parts on one line for logs. The code from the inherited ID appears
        /// under the label Code.
        /// </summary>
        public override string ToString()
        {
            // A null Entity is replaced by an empty string; string.Format already prints a null
            // Message as empty. For example, an Error result for LengthExceedsMaximum prints
            // Result Type='Error', Entity='', Code = 'Jallavex ErrorCode, VAL10019:
            // LENGTH_EXCEEDS_MAXIMUM', Message='...'.
            return string.Format("Result Type='{0}', Entity='{1}', Code = '{2}', Message='{3}'",
                             this.ResultType, this.Entity ?? string.Empty, this.ID, this.Message);
        }

        /// <summary>
        /// This struct defines the validation error codes that get returned whenever an entity (think BO) fails to match the definitions
        /// Throughout the code base the errors get raised with a set of parameters fill in the holes ({0}, {1}, ...) that you can find for each error code.
        /// </summary>
        public struct IDs
        {
            /// <summary>
            /// VAL10013 NOT_LEAF_FAMILY
            /// Versionable Data Model objects require FamilyCode to be a leaf node, but the current value that is {0} is not a leaf node.
            /// </summary>
            public const string NotLeafFamily = "Jallavex ErrorCode, VAL10013: NOT_LEAF_FAMILY";

            /// <summary>
            /// VAL10014 LINK_FAMILY_ON_OBJECT
            /// Link families cannot be used on objects but the current object has a family code pointing to a family that is defined as a link: {0}, {1}.
            /// </summary>
            public const string LinkFamilyOnObject = "Jallavex ErrorCode, VAL10014: LINK_FAMILY_ON_OBJECT";

            /// <summary>
            /// VAL10015 OBJECT_FAMILY_ON_LINK
            /// Object families cannot be used on links but the current link has a family code pointing to a family that is defined as an object: {0}, {1}.
            /// </summary>
            public const string ObjectFamilyOnLink = "Jallavex ErrorCode, VAL10015: OBJECT_FAMILY_ON_LINK";

            /// <summary>
            /// VAL10016 MANDATORY_VALUE_MISSING
            /// Jallavex has a valid value for mandatory attributes, but there is no value defined for attribute {0} for family {1}. 
            /// </summary>
            public const string MandatoryValueMissing = "Jallavex ErrorCode, VAL10016: MANDATORY_VALUE_MISSING";

            /// <summary>
            /// VAL10017 PRIMARY_VALUE_MISSING
            /// Jallavex requires that all primary attributes have a value.  Attribute '{0}' is marked as primary but has no value defined.
            /// </summary>
            public const string PrimaryValueMissing = "Jallavex ErrorCode, VAL10017: PRIMARY_VALUE_MISSING";

            /// <summary>
            /// VAL10018 INVALID_LOOKUP_VALUE
            /// Jallavex ErrorCode, VAL10018: INVALID_LOOKUP_VALUE
            /// The collection of values available to be used as a lookup value are found in the attribute's definition. Value {1} is not a valid choice for attribute {0}
            /// </summary>
            public const string InvalidLookupValue = "Jallavex ErrorCode, VAL10018: INVALID_LOOKUP_VALUE";

            /// <summary>
            /// VAL10019 LENGTH_EXCEEDS_MAXIMUM
            /// Jallavex enforces the validation of entities.  In this case the length of the value for field {0} is {1} while the allowable size is {2}. 
            /// </summary>
            public const string LengthExceedsMaximum = "Jallavex ErrorCode, VAL10019: LENGTH_EXCEEDS_MAXIMUM";

            /// <summary>
            /// VAL10020 INVALID_REFERENCED_OBJECT
            /// Jallavex  requires a copy of the raw data type 6 attributes (objects) be stored in ATTRIBUTE.VALUE.  In this instance, the information in Attributes "Attribute 1 {0}, Attribute 2 {1}, Attribute 3 {2}" does not exist in the BO table. 
            /// </summary>
            public const string InvalidReferencedObject = "Jallavex ErrorCode, VAL10020: INVALID_REFERENCED_OBJECT";

            /// <summary>
            /// VAL10021 INVALID_LIFECYCLE_STATE
            /// The component is being set to use a lifecycle state that is not assigned to the family rule for that family. The state being assigned is {0}.
            /// </summary>
            public const string InvalidLifecycleState = "Jallavex ErrorCode, VAL10021: INVALID_LIFECYCLE_STATE";

            /// <summary>
            /// VAL10022 INVALID_DATA_TYPE
            /// Jallavex requires a valid attribute data type, but for attribute '{0}' the value is '{1}'.
            /// </summary>
            public const string InvalidDataType = "Jallavex ErrorCode, VAL10022: INVALID_DATA_TYPE";

            /// <summary>
            /// VAL10023 COMPOSITION_RULES_VIOLATION
            /// Jallavex validation the parent object's family rule to ensure that all containment rules are correct.  The containment rules being violated are: Family='{0}' ContainsFamily='{1}' Minimum={2} Maximum={3} Actual={4}.
            /// </summary>
            public const string CompositionRulesViolation = "Jallavex ErrorCode, VAL10023: COMPOSITION_RULES_VIOLATION";

            /// <summary>
            /// VAL10024 PROMOTION_VIOLATES_COMPOSITION_RULES
            /// The system validates that Lifecycle families do not violate the family rules as children are added to parents.  A promotion has been attempted on component {0} (family {1}) that has components that do not promote to the same lifecycle state that are also owned by a parent, {2} (family {3}).  As an example, if you have a SKU disassembled into parts, and you Deprecate the SKU, you must either deprecate the parts, or first archive the link between the parts and the SKU.  A component can only promote to a state if the states of its children allow for it, independent of if the parent allows the child to belong to the destination state.
            /// </summary>
            public const string PromotionViolatesCompositionRules = "Jallavex ErrorCode, VAL10024: PROMOTION_VIOLATES_COMPOSITION_RULES";

            /// <summary>
            /// VAL10025 WORKFLOW_LINK_FROM_ID_MISSING
            /// Each INITIALIZATION_WORKFLOW_LINK must have a Link.FromObject that is either an INITIALIZATION_WORKFLOW_ACTIVITY or an INITIALIZATION_WORKFLOW_ACTIVITY variant  but link '{0}' has 'From' '{1}'.
            /// </summary>
            public const string WorkflowLinkFromIdMissing = "Jallavex ErrorCode, VAL10025: WORKFLOW_LINK_FROM_ID_MISSING";

            /// <summary>
            /// VAL10026 WORKFLOW_LINK_TO_ID_MISSING
            /// Each INITIALIZATION_WORKFLOW_LINK must have a Link.ToObject that is either an INITIALIZATION_WORKFLOW_ACTIVITY or an INITIALIZATION_WORKFLOW_ACTIVITY variant but link '{0}' has 'To' '{1}'.
            /// </summary>
            public const string WorkflowLinkToIdMissing = "Jallavex ErrorCode, VAL10026: WORKFLOW_LINK_TO_ID_MISSING";

            /// <summary>
            /// VAL10027 WORKFLOW_ACTIVITY_CONNECTED_TO_ITSELF
            /// A workflow activity cannot be connected to itself, but activity '{0}' was connected to itself.
            /// </summary>
            public const string WorkflowActivityConnectedToItself = "Jallavex ErrorCode, VAL10027: WORKFLOW_ACTIVITY_CONNECTED_TO_ITSELF";

            /// <summary>
            /// VAL10028 WORKFLOW_CORRUPTED
            /// Jallavex has identified a corrupt workflow.  The identified workflow template cannot be used to initialize a workflow.  No children can have the same code.  Code for object ({0}) is '{1}' which was found on object ({2}).
            /// </summary>
            public const string WorkflowCorrupted = "Jallavex ErrorCode, VAL10028: WORKFLOW_CORRUPTED";

            /// <summary>
            /// VAL10029 WORKFLOW_LINK_CONNECT_FROM_MISSING_ACTIVITY
            /// A workflow link's 'From' references an activity that is either missing, or the object's family code points to a family code that is neither INITIALIZATION_WORKFLOW_ACTIVITY or a child of INITIALIZATION_WORKFLOW_ACTIVITY.  Activity '{0}' (id = '{1}') was not found for link '{2}'
            /// </summary>
            public const string WorkflowLinkConnectFromMissingActivity = "Jallavex ErrorCode, VAL10029: WORKFLOW_LINK_CONNECT_FROM_MISSING_ACTIVITY";

            /// <summary>
            /// VAL10030 WORKFLOW_LINK_CONNECT_TO_MISSING_ACTIVITY
            /// A workflow link's 'To' references an activity that is either missing, or the object's family code points to a family code that is either a INITIALIZATION_WORKFLOW_ACTIVITY or a child of INITIALIZATION_WORKFLOW_ACTIVITY.  Activity '{0}' (id = '{1}') was not found for link '{2}'.
            /// </summary>
            public const string WorkflowLinkConnectToMissingActivity = "Jallavex ErrorCode, VAL10030: WORKFLOW_LINK_CONNECT_TO_MISSING_ACTIVITY";

            /// <summary>
            /// VAL10031 WORKFLOW_RESPONSE_MISSING_ON_LINK
            /// An INITIALIZATION_WORKFLOW_LINK with FromFamily 'INITIALIZATION_WORKFLOW_APPROVE' or 'INITIALIZATION_WORKFLOW_REJECT' resulted in a response that is missing.  Link Name='{0}' Response='{1}' FromActivityName='{2}' ToActivityName='{3}'.
            /// </summary>
            public const string WorkflowResponseMissingOnLink = "Jallavex ErrorCode, VAL10031: WORKFLOW_RESPONSE_MISSING_ON_LINK";

            /// <summary>
            /// VAL10032 WORKFLOW_RESPONSE_MISSING
            /// A workflow link cannot have a blank Response value but link {0} was found to have a missing/empty Response value.
            /// </summary>
            public const string WorkflowResponseMissing = "Jallavex ErrorCode, VAL10032: WORKFLOW_RESPONSE_MISSING";

            /// <summary>
            /// VAL10033 WORKFLOW_REJECT_MUST_BE_DONE_TO_HUMAN_OR_TIMER
            /// When a workflow link has a From port ='Reject' then the destination (To port) must be a Human or Timer activity. Destination activity {0} was not found.
            /// </summary>
            public const string WorkflowInvalidRejectActivity = "Jallavex ErrorCode, VAL10033: WORKFLOW_REJECT_MUST_BE_DONE_TO_HUMAN_OR_TIMER";

            /// <summary>
            /// VAL10034 WORKFLOW_CONSULT_CAN_HAVE_LINK_FROM_CONSULT_OR_APPROVAL
            /// When a workflow link has a To port ='Consult' then the source (From port) must be a Consult, Approve, Reject, or Start activity. Destination activity {0} was not found.
            /// </summary>
            public const string WorkflowInvalidConsultActivity = "Jallavex ErrorCode, VAL10034: WORKFLOW_CONSULT_CAN_HAVE_LINK_FROM_CONSULT_OR_APPROVAL";

            /// <summary>
            /// VAL10035 WORKFLOW_NOT_INITIALIZED
            /// A workflow template {0} must be initialized before it can be used.  It has not yet been initialized.
            /// </summary>
            public const string WorkflowNotInitialized = "Jallavex ErrorCode, VAL10035: WORKFLOW_NOT_INITIALIZED";

            /// <summary>
            /// VAL10036 WORKFLOW_REJECT_CREATES_CIRCULAR_REFERENCE
            /// A 'Reject' workflow link is allowed to create a circular reference (loop) but the new circular reference ({1}) created begins {0} time(s) earlier than expected.
            /// </summary>
            public const string WorkflowCircularReference = "Jallavex ErrorCode, VAL10036: WORKFLOW_REJECT_CREATES_CIRCULAR_REFERENCE";

            /// <summary>
            /// VAL10037 WORKFLOW_ACTIVITY_HAS_NO_INCOMING_LINKS
            /// A workflow activity cannot have a missing incoming link but activity {0} has no incoming links.
            /// </summary>
            public const string WorkflowNoIncomingLinks = "Jallavex ErrorCode, VAL10037: WORKFLOW_ACTIVITY_HAS_NO_INCOMING_LINKS";

            /// <summary>
            /// VAL10038 WORKFLOW_ACTIVITY_HAS_NO_OUTGOING_LINKS
            /// A workflow activity cannot have a missing outgoing link but activity {0} has no outgoing links.
            /// </summary>
            public const string WorkflowNoOutgoingLinks = "Jallavex ErrorCode, VAL10038: WORKFLOW_ACTIVITY_HAS_NO_OUTGOING_LINKS";

            /// <summary>
            /// VAL10039 WORKFLOW_NOTIFICATION_HAS_OUTGOING_LINKS
            /// A 'Notification' workflow activity cannot have an outgoing link but activity {0} has {1} outgoing link(s).
            /// </summary>
            public const string WorkflowNotificationHasOutgoingLinks = "Jallavex ErrorCode, VAL10039: WORKFLOW_NOTIFICATION_HAS_OUTGOING_LINKS";

            /// <summary>
            /// VAL10040 WORKFLOW_GATEWAY_HAS_NO_OUTGOING_LINKS
            /// A workflow gateway activity must have at least 1 outgoing link but activity {0} has none.
            /// </summary>
            public const string WorkflowGatewayHasNoOutgoingLinks = "Jallavex ErrorCode, VAL10040: WORKFLOW_GATEWAY_HAS_NO_OUTGOING_LINKS";

            /// <summary>
            /// VAL10041 WORKFLOW_CONTAINS_LOOP
            /// Workflows are allowed to have loops, but this workflow contains a 'Reject' link that creates a loop that never reaches the destination.  It needs an 'Approve' link to get to the destination. Loop detected is: '{1}' The number of times the reject is detected earlier than expected is: '{0}'.
            /// </summary>
            public const string WorkflowContainsLoop = "Jallavex ErrorCode, VAL10041: WORKFLOW_CONTAINS_LOOP";

            /// <summary>
            /// VAL10042 WORKFLOW_SOME_ROUTES_DO_NOT_REACH_END
            /// Workflows are allowed to have loops, but this workflow contains a route that never reaches the destination.  It needs an 'Approve' link to get to the destination. At least one route doe not reach the destination, such as Route '{0}'.
            /// </summary>
            public const string WorkflowSomeRoutesDoNotReachEnd = "Jallavex ErrorCode, VAL10042: WORKFLOW_SOME_ROUTES_DO_NOT_REACH_END";

            /// <summary>
            /// VAL10043 WORKFLOW_PATH_DESTINATION_MISSING
            /// A workflow activity must have a WorkflowObject containing information such as a path to where the information is stored, but activity '{0}' has no WorkflowObject for the activity.
            /// </summary>
            public const string WorkflowPathDestinationMissing = "Jallavex ErrorCode, VAL10043: WORKFLOW_PATH_DESTINATION_MISSING";

            /// <summary>
            /// VAL10044 WORKFLOW_ACTIVITIES_ARE_MISSING
            /// A workflow must have at least one child of 'INITIALIZATION_WORKFLOW_ACTIVITY' but no children were found.
            /// </summary>
            public const string WorkflowActivitiesMissing = "Jallavex ErrorCode, VAL10044: WORKFLOW_ACTIVITIES_ARE_MISSING";

            /// <summary>
            /// VAL10045 WORKFLOW_PATH_FAMILY_CODE_MISSING_ON_DESTINATION
            /// When the Version field is not empty, the Variation and FamilyDescription fields are required. In this instance, the FamilyCode field has a value, but the client-side code failed.
            /// </summary>
            public const string WorkflowPathFamilyCodeMissingOnDestination = "Jallavex ErrorCode, VAL10045: WORKFLOW_PATH_FAMILY_CODE_MISSING_ON_DESTINATION";

            /// <summary>
            /// VAL10046 WORKFLOW_LINKS_ARE_MISSING
            /// A workflow must have at least one child of 'INITIALIZATION_WORKFLOW_LINK' but no child was found.
            /// </summary>
            public const string WorkflowLinksMissing = "Jallavex ErrorCode, VAL10046: WORKFLOW_LINKS_ARE_MISSING";

            /// <summary>
            /// VAL10047 ATTRIBUTE_NOT_DEFINED_ON_FAMILY
            /// Attributes must be defined on the object to which they are assigned.  Attribute {0} is assigned to an object ({1}) but is not defined for the family of the identified object.
            /// </summary>
            public const string AttributeNotDefinedOnFamily = "Jallavex ErrorCode, VAL10047: ATTRIBUTE_NOT_DEFINED_ON_FAMILY";

            /// <summary>
            /// VAL10048 TYPE_MISMATCH
            /// Jallavex verifies the data type of attributes to ensure they are the correct type. Attribute {0} is of the wrong type, the engine found {1}, but expected {2}.
            /// </summary>
            public const string TypeMismatch = "Jallavex ErrorCode, VAL10048: TYPE_MISMATCH";

            /// <summary>
            /// VAL10049 LIFECYCLE_COMPOSITION_RULES_VIOLATION
            /// Validation checks to verify parent/child lifecycle states are allowed by the System of Record.  Family '{0}' (state '{1}') is not allowed to contain children of family '{2}' (state '{3}').
            /// </summary>
            public const string LifecycleCompositionRulesViolation = "Jallavex ErrorCode, VAL10049: LIFECYCLE_COMPOSITION_RULES_VIOLATION";

            /// <summary>
            /// VAL10050 DUPLICATE_SET_OF_PRIMARY_VALUES
            /// Jallavex had an attempt to create a new set of primary attributes (which are used to uniquely identify an entity) but it already exists.  Here are the details of the offending entity.  {0}
            /// </summary>
            public const string DuplicateSetOfPrimaryValues = "Jallavex ErrorCode, VAL10050: DUPLICATE_SET_OF_PRIMARY_VALUES";

            /// <summary>
            /// VAL10051 CONNECT_OBJECT_TO_ITSELF
            /// A link between objects must have links with a difference in object identifiers.  The ToObject id and FromObject id were both {0}.
            /// </summary>
            public const string ConnectObjectToItself = "Jallavex ErrorCode, VAL10051: CONNECT_OBJECT_TO_ITSELF";

            /// <summary>
            /// VAL10052 ITEM_REVISION_NOT_SET
            /// Jallavex requires the Revision attribute to have a valid value that is not null or empty. Client-side code validation failed.
            /// </summary>
            public const string ItemRevisionNotSet = "Jallavex ErrorCode, VAL10052: ITEM_REVISION_NOT_SET";

            /// <summary>
            /// VAL10053 EFFECTIVITY_END_BEFORE_START
            /// The effective until date is sooner than the start date. Start date is {0}, but end date is {1}.
            /// </summary>
            public const string EffectivityEndBeforeStart = "Jallavex ErrorCode, VAL10053: EFFECTIVITY_END_BEFORE_START";

            /// <summary>
            /// VAL10054 EFFECTIVITY_END_IN_PAST
            /// Can't create link with effectivity that expires in the past. Effective until date of {0} is in the past.
            /// </summary>
            public const string EffectivityEndInPast = "Jallavex ErrorCode, VAL10054: EFFECTIVITY_END_IN_PAST";

            /// <summary>
            /// VAL10055 DUPLICATE_ITEM_REVISION
            /// Validation checks the Data Model for flags that require unique entries for fields like name and revision.  This instance is caused by objects with family and revision '{0}' having the same revision when created by the same user.  At present, only families with the same name can have
            /// the same revision.  Here's the information on the object being processed when the Data Model validation took place: {1}
            /// </summary>
            public const string DuplicateItemRevision = "Jallavex ErrorCode, VAL10055: DUPLICATE_ITEM_REVISION";

            /// <summary>
            /// VAL10056 NOT_CONSECUTIVE_REVISION
            /// Revisions of an item not in a sequential order. The following revision '{0}' does not match next revision code {1}.
            /// </summary>
            public const string NotConsecutiveRevision = "Jallavex ErrorCode, VAL10056: NOT_CONSECUTIVE_REVISION";

            /// <summary>
            /// VAL10057 METAINFO_CODE_INVALID
            /// MetaInfoObject code contains space and or characters not allowed [ "','@','#','$','&amp;', '!', '%', '^', '*', '(',')','?', '&lt;', '&gt;' ], code is {0}.
            /// </summary>
            public const string MetaInfoObjectCodeInvalid = "Jallavex ErrorCode, VAL10057: METAINFO_CODE_INVALID";

            /// <summary>
            /// VAL10058 ATTRIBUTE_NOT_ASSOCIATED
            /// The requested action {0} could not be satisfied because the following attribute {1} does not belong to the behavior's set of type-specific persisted attributes; thus cannot be accessed since MetaInfoObjects inherit behaviors through inheritance.
            /// </summary>
            public const string AttributeNotAssociatedToBehaviorFamily = "Jallavex ErrorCode, VAL10058: ATTRIBUTE_NOT_ASSOCIATED";

            /// <summary>
            /// VAL10059 INHERITED_BEHAVIOR_CANNOT_BE_MODIFIED
            /// Attempted to remove the black box behavior '{0}' on MetaInfoObject '{1}' but because the family inherits the behavior this is not allowed.
            /// </summary>
            public const string InheritedBehaviorCannotBeModified = "Jallavex ErrorCode, VAL10059: INHERITED_BEHAVIOR_CANNOT_BE_MODIFIED";

            /// <summary>
            /// VAL10060 METAINFO_CODE_EMPTY
            /// MetaInfoObject code cannot be empty, Metainfo object ({0}) with family code of '{1}' has an empty code.
            /// </summary>
            public const string MetaInfoObjectCodeEmpty = "Jallavex ErrorCode, VAL10060: METAINFO_CODE_EMPTY";

            /// <summary>
            /// VAL10066 REVISION_QUESTION_MARK
            /// We cannot create a revision named '?' (a question mark) as this interferes with how we communicate objects through URL and SQL structures.
            /// </summary>
            public const string RevisionCannotBeQuestionMark = "Jallavex ErrorCode, VAL10066: REVISION_QUESTION_MARK";

            /// <summary>
            /// VAL10067 MASTER_ALREADY_EXISTS
            /// Jallavex verifies that links that require a single Master are validated against the existing Master Link.  Link (id {1}) '{0}' attempted to create a new FromObject that is already represented.  The conflicting link family is '{2}', the conflicting item is '{3}', and the conflicting entity being linked is '{4}'.  
            /// </summary>
            public const string MasterAlreadyExists = "Jallavex ErrorCode, VAL10067: MASTER_ALREADY_EXISTS";

            /// <summary>
            /// VAL10068 LINK_ALREADY_EXISTS
            /// Jallavex verifies the Data Model by checking the link integrity.  In this case the link described by (parent id {1}, family '{0}', child id {2}}) already exists.
            /// </summary>
            public const string LinkAlreadyExists = "Jallavex ErrorCode, VAL10068: LINK_ALREADY_EXISTS";

            /// <summary>
            /// VAL10069 EFFECTIVITY_PERIODS_OVERLAP
            /// The effectivity period of the new link cannot overlap with the effectivity period of the adjacent link.
            /// </summary>
            public const string EffectivityPeriodsOverlap = "Jallavex ErrorCode, VAL10069: EFFECTIVITY_PERIODS_OVERLAP";
        }
    }
}
