/*
 * Holds the antivirus settings used on the transport side. It adds bulk-message filtering and
 * group-expanded attachment rules to the generic AntivirusSettings base. Several Transport
 * properties are typed views over base members. Assigning any of the three extra settings objects
 * raises its own change event so subscribers can rebuild what they derive from it.
 * BulkMessagesFilteringSenderAddressWhiteList is computed from the exclusions each time it is
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.SecurityForExchange.Antivirus;
using Configuration.SecurityForExchange.AttachmentFiltering;
using Configuration.SecurityForExchange.ScanExcludedItem;
using Enterprise.Common;
using Enterprise.Configuration.Subsets;
using JetBrains.Annotations;

namespace BusinessRules.Antivirus
{
	public sealed class TransportAntivirusSettings : AntivirusSettings<ITransportAntivirusActionSettings2>, ITransportAntivirusBulkMessageFilteringSettings
	{
		private IGroupExpandedBulkMessagesFilteringExclusions _bulkMessagesFilteringSenderWhiteListSettings;

		private IBulkMessagesFilteringSettings _bulkMessagesFilteringSettings;

		private IGroupExpandedUsersAttachementFilteringRules _ruleBasedGroupExpandedUsersAttachmentFilteringRules;

		public ITransportAntivirusGeneralSettings TransportGeneralSettings
		{
			// The cast expects GeneralSettings to hold an ITransportAntivirusGeneralSettings. Any
			// other object assigned through the base makes this getter throw InvalidCastException.
			get { return (ITransportAntivirusGeneralSettings)GeneralSettings; }
			set { GeneralSettings = value; }
		}

		public ITransportAntivirusActionSettings2 TransportActionSettings
		{
			get { return base.ActionSettings; }
			set { base.ActionSettings = value; }
		}

		public IAttachmentFilteringSettings4 TransportAttachmentFilteringSettings
		{
			get { return base.AttachmentFilteringSettings; }
			set { base.AttachmentFilteringSettings = value; }
		}

		public IGroupExpandedUsersAttachementFilteringRules TransportRuleBasedGroupExpandedUsersAttachmentFilteringRules
		{
			get { return _ruleBasedGroupExpandedUsersAttachmentFilteringRules; }
			set
			{
				// The field is stored before the event fires, so handlers that read the property
				// see the new value.
				_ruleBasedGroupExpandedUsersAttachmentFilteringRules = value;
				OnRuleBasedGroupExpandedUsersAttachementFilteringRulesChanged.Invoke();
			}
		}

		public ITransportAntivirusActionSubjectPrefixSubset2 AntivirusSubjectPrefixSettings { get; set; }

		public IGroupExpandedBulkMessagesFilteringExclusions BulkMessagesFilteringSenderScanExclusions
		{
			get { return _bulkMessagesFilteringSenderWhiteListSettings; }
			set
			{
				_bulkMessagesFilteringSenderWhiteListSettings = value;
				OnBulkMessagesFilteringSenderWhiteListSettingsChanged.Invoke();
			}
		}

		public IEnumerable<string> BulkMessagesFilteringSenderAddressWhiteList
		{
			get
			{
				// Disabled exclusions give an empty list even if entries are stored. This getter
				// dereferences the exclusions, so they must be assigned first.
				if (!BulkMessagesFilteringSenderScanExclusions.Enabled)
				{
					return Enumerable.Empty<string>();
				}
				// Select is deferred, so the email of each entry is read when the result is
				// enumerated, not when the property is read.
				return BulkMessagesFilteringSenderScanExclusions.List.Select(item => item.Email);
			}
		}

		public IBulkMessagesFilteringSettings BulkMessagesFilteringSettings
		{
			get { return _bulkMessagesFilteringSettings; }
			set
			{
				_bulkMessagesFilteringSettings = value;
				OnBulkMessagesFilteringSettingsChanged.Invoke();
			}
		}

		/// <summary>
		/// Each event starts with a no-op handler so the setters can call Invoke without a null
		/// check.
		/// </summary>
		public event Action OnRuleBasedGroupExpandedUsersAttachementFilteringRulesChanged = Actions.DoNothing;

		public event Action OnBulkMessagesFilteringSenderWhiteListSettingsChanged = Actions.DoNothing;

		public event Action OnBulkMessagesFilteringSettingsChanged = Actions.DoNothing;
	}
}
