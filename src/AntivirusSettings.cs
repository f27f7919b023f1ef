/*
 * Holds the antivirus settings the processor reads on each scan, and announces changes to
 * exclusion data through two events. Setting ExclusionSettings rebuilds the cached file-mask array
 * before raising FileMasksToExcludeChanged, and setting ExcludedEmailAddressesSettings raises
 * OnExcludedEmailAddressesSettingsChanged; subclasses fill the general, action and
 * attachment-filtering settings.
 */
using System;
using System.Linq;
using Configuration.SecurityForExchange.AttachmentFiltering;
using Configuration.SecurityForExchange.Ksn;
using Configuration.SecurityForExchange.Licensing;
using Enterprise.Common;
using Enterprise.Configuration.Subsets;
using Enterprise.Configuration.Subsets.Miscellaneous;
using Enterprise.Configuration.Subsets.Updates;
using InterceptorContext;
using Configuration.SecurityForExchange.Antivirus;

namespace BusinessRules.Antivirus
{
    public abstract class AntivirusSettings<TAntivirusActionSettings> where TAntivirusActionSettings: IAntivirusActionSettings
    {
        /// <summary>
        /// F331027.MTHD.001.01
        /// Raises if ScanSettings.ExcludedEmailAddressesSettings are changed.
        /// </summary>
        public event Action OnExcludedEmailAddressesSettingsChanged = Actions.DoNothing;
        
        /// <summary>
        /// F331620.MTHD.001.02
        /// Raises if file masks to exclude are changed.
        /// </summary>
        public event Action FileMasksToExcludeChanged = Actions.DoNothing;

        public FilterAction ErrorFilterAction { get; set; }

        public FilterAction TimeoutFilterAction { get; set; }

        public string[] FileMasksToExclude
        {
            // cache value because get_ExcludedFileMasks reads and parses configuration each time
            // File masks are used much more frequently, so cache is updated
            // in ExclusionSettings.setter to reduce chances of unintentional changes
            get { return _fileMasksToExclude; }
        }

        public IAntivirusGeneralSettings GeneralSettings { get; protected set; }

        public TAntivirusActionSettings ActionSettings { get; protected set; }

        public IAttachmentFilteringSettings4 AttachmentFilteringSettings { get; protected set; }

        public IKsnCloudSettingsSubset4 KsnCloudSettingsSubset { get; set; }

        public ICommonAntivirusSettings2 CommonSettings { get; set; }

        public ILicensingStatusSubset LicensingStatus { get; set; }
        
        public IAntivirusExclusionSettings3 ExclusionSettings
        {
            get { return _antivirusExclusionSettings3; }
            set
            {
                // The field is stored before the cache is rebuilt and the event is raised, so
                // handlers read matching values; a null value throws on ExcludedFileMasks after
                // the field has already been replaced.
                _antivirusExclusionSettings3 = value;
                // A new array replaces the old one instead of being filled in place, so a reader
                // holding the previous reference never sees a half-built list.
                _fileMasksToExclude = ToStringMaskArray(value.ExcludedFileMasks);
                FileMasksToExcludeChanged();
            }
        }

        public IGroupExpandedAntivirusUserScanExclusions ExcludedEmailAddressesSettings
        {
            get
            {
                return _excludedEmailAddressesSettings;
            }
            set
            {
                // Nothing is cached here, and the event is raised on every assignment, even when
                // the same object is assigned again.
                _excludedEmailAddressesSettings = value;
                OnExcludedEmailAddressesSettingsChanged();
            }
        }

        public AntivirusPerformanceSettings PerformanceSettings { get; set; }

        public IAntivirusUpdateStatusSubset UpdateStatus { get; set; }

        /// <summary>
        /// Converts entity list to string array.
        /// Assigns empty array if entity list is disabled.
        /// </summary>
        private static string[] ToStringMaskArray(IEntityListSettings<IFileMask> fileMasks)
        {
            // A disabled list yields an empty array even if it still holds masks; an enabled list
            // with two masks yields a two-element array of their items.
            return fileMasks.Enabled
                ? fileMasks.List.Select(fileMask => fileMask.Item).ToArray()
                : Enumerable.Empty<string>().ToArray();
        }

        /// <summary>
        /// Volatile so a thread reading FileMasksToExclude sees the latest array assigned by the
        /// setter; it starts empty, so reads before the first ExclusionSettings assignment return
        /// no masks.
        /// </summary>
        private volatile string[] _fileMasksToExclude = new string[]{};
        private IGroupExpandedAntivirusUserScanExclusions _excludedEmailAddressesSettings;
        private IAntivirusExclusionSettings3 _antivirusExclusionSettings3;

        protected AntivirusSettings()
        {
        }
    }
}
