/*
 * Counts how many messages each sender has sent within a sliding window of PeriodInMinutes and
 * reports when any counted key goes over MaximumMailsCount. A key is the sender alone, or the
 * sender combined with the subject and with each attachment name, depending on the settings. Each
 * check appends the current UTC time to every key's list in a shared concurrent dictionary and
 * then counts the entries inside the window. A periodic job started in the constructor trims old
 * timestamps and drops empty keys. A settings-change handler clears the dictionary when the
 * counting rules change. Dispose cancels the job and unsubscribes the handler.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Common.Emailing;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Threading;
using Enterprise.Common.Threading.SynchronizedCollections;
using InterceptorContext;
using Configuration.SecurityForExchange.Antivirus;

namespace BusinessRules.Antivirus.BulkMessagesFiltering
{
    [Concurrent]
    public sealed class BulkMessagesFilter : IBulkMessagesFilter
    {
        /// <summary>
        /// Maps each message key to the times it was seen. Message checks and the cleaning job use
        /// it concurrently.
        /// </summary>
        private readonly ConcurrentDictionary<string, SynchronizedList<DateTime>> _messagesOccurrenceDictionary =
                new ConcurrentDictionary<string, SynchronizedList<DateTime>>();
        private readonly ICurrentTimeProvider _currentTimeProvider;
        private readonly ITransportAntivirusBulkMessageFilteringSettings _transportAntivirusSettingsBulkMessageFilteringSettings;
        private readonly ICancelableDelayedJob _obsoleteDictionaryRecordsCleaningJob;
        /// <summary>
        /// Settings seen at the last change notification. Only used to decide whether the counters
        /// are still valid.
        /// </summary>
        private IBulkMessagesFilteringSettings _previousBulkMessagesFilteringSettings;

        public BulkMessagesFilter(ICurrentTimeProvider currentTimeProvider,
            ITransportAntivirusBulkMessageFilteringSettings transportAntivirusSettingsBulkMessageFilteringSettings,
            IDelayedJobExecuter delayedJobExecuter,
            TimeSpan obsoleteDictionaryRecordsCleaningInterval)
        {
            _currentTimeProvider = currentTimeProvider;
            _transportAntivirusSettingsBulkMessageFilteringSettings = transportAntivirusSettingsBulkMessageFilteringSettings;
            // The job first runs after one interval and then repeats at that same interval.
            _obsoleteDictionaryRecordsCleaningJob = delayedJobExecuter
                    .StartPeriodicJobAfterDelay(obsoleteDictionaryRecordsCleaningInterval,
                        CleanObsoleteDictionaryRecords, obsoleteDictionaryRecordsCleaningInterval);
            // The settings at creation are the baseline the first change is compared with; the
            // handler records each new settings object.
            _previousBulkMessagesFilteringSettings = _transportAntivirusSettingsBulkMessageFilteringSettings.BulkMessagesFilteringSettings;
            _transportAntivirusSettingsBulkMessageFilteringSettings.OnBulkMessagesFilteringSettingsChanged += ClearOccurrenceDictionaryIfRequired;
        }

        public bool IsMessageSendLimitAchieved(IAntivirusTransportMessage message)
        {
            // The message is recorded before the limit is judged, so messages over the limit still
            // add to the count.
            return InsertMessageKeysAndDetectLimitAchieved(GetMessageKeys(message));
        }

        public void Dispose()
        {
            _obsoleteDictionaryRecordsCleaningJob.Cancel();
            _transportAntivirusSettingsBulkMessageFilteringSettings.OnBulkMessagesFilteringSettingsChanged -= ClearOccurrenceDictionaryIfRequired;
        }

        /// <summary>
        /// Runs on every settings change. It always stores the new settings, so the next change is
        /// compared with these rather than with the original ones.
        /// </summary>
        private void ClearOccurrenceDictionaryIfRequired()
        {
            if (IsClearingRequired(_previousBulkMessagesFilteringSettings,
                _transportAntivirusSettingsBulkMessageFilteringSettings.BulkMessagesFilteringSettings))
            {
                _messagesOccurrenceDictionary.Clear();
            }

            _previousBulkMessagesFilteringSettings =
                _transportAntivirusSettingsBulkMessageFilteringSettings.BulkMessagesFilteringSettings;
        }

        private static bool IsClearingRequired(IBulkMessagesFilteringSettings previousSettings,
            IBulkMessagesFilteringSettings newSettings)
        {
            // With no earlier settings there are no counts that depend on them, so nothing is
            // cleared.
            if (previousSettings == null)
            {
                return false;
            }

            // Turning subject or attachment checks on or off changes the shape of the keys. A new
            // limit or period would misjudge the old counts. Any of these four differences
            // therefore empties the dictionary.
            return
                previousSettings.DoCheckAttachment != newSettings.DoCheckAttachment ||
                previousSettings.DoCheckSubject != newSettings.DoCheckSubject ||
                previousSettings.MaximumMailsCount != newSettings.MaximumMailsCount ||
                previousSettings.PeriodInMinutes != newSettings.PeriodInMinutes;
        }

        /// <summary>
        /// Example: From "a@x", Subject "Hi", one attachment "f.txt", both checks on, gives
        /// "a@x;s:Hi" and "a@x;a:f.txt". With both checks off it gives just "a@x". With only the
        /// attachment check on and no attachments it gives no keys, so the message is never
        /// counted.
        /// </summary>
        private IEnumerable<string> GetMessageKeys(IAntivirusTransportMessage message)
        {
            var doCheckSubject = _transportAntivirusSettingsBulkMessageFilteringSettings
                .BulkMessagesFilteringSettings.DoCheckSubject;
            var doCheckAttachment = _transportAntivirusSettingsBulkMessageFilteringSettings
                .BulkMessagesFilteringSettings.DoCheckAttachment;

            if (!doCheckSubject && !doCheckAttachment)
            {
                yield return message.From;
            }

            if (doCheckSubject)
            {
                yield return message.From + ";s:" + message.Subject;
            }

            if (doCheckAttachment)
            {
                foreach (var attachment in message.Attachments)
                {
                    yield return message.From + ";a:" + attachment.FileName;
                }
            }
        }

        private bool InsertMessageKeysAndDetectLimitAchieved(IEnumerable<string> messageKeys)
        {
            var currentTime = _currentTimeProvider.GetCurrentUtcTime();
            // Select is lazy. ToArray forces every key to be recorded before Any runs; otherwise
            // Any would stop inserting at the first key over the limit.
            var messageOccurrenceLists = messageKeys.Select(messageKey =>
                _messagesOccurrenceDictionary.AddOrUpdate(messageKey,
                    _ => new SynchronizedList<DateTime>(currentTime.Yield()),
                    (_, messageOccurrencesTimeList) =>
                    {
                        messageOccurrencesTimeList.Add(currentTime);
                        return messageOccurrencesTimeList;
                    })).ToArray();

            return messageOccurrenceLists
                .Any(messageOccurrenceList => DoMessageOccurrencesExceedsLimit(messageOccurrenceList, currentTime));
        }

        private bool DoMessageOccurrencesExceedsLimit(SynchronizedList<DateTime> messageOccurrenceList,
            DateTime currentTime)
        {
            // Counts entries at or after the window start, reading the period setting for each
            // entry. Example: limit 3, period 10 minutes. A fourth message within 10 minutes gives
            // a count of 4, and 4 > 3, so the limit is reached. The third message does not reach
            // it.
            return messageOccurrenceList
                       .Count(messageOccurrenceTime => messageOccurrenceTime >= GetCurrentIntervalStartTime(currentTime)) >
                   _transportAntivirusSettingsBulkMessageFilteringSettings.BulkMessagesFilteringSettings.MaximumMailsCount;
        }

        private void CleanObsoleteDictionaryRecords()
        {
            // Enumerating a ConcurrentDictionary is allowed while it is being modified, including
            // TryRemove inside this loop.
            foreach (var record in _messagesOccurrenceDictionary)
            {
                var currentTime = _currentTimeProvider.GetCurrentUtcTime();
                record.Value.RemoveAll(messageOccurrence =>
                    messageOccurrence < GetCurrentIntervalStartTime(currentTime));
                // A key whose timestamps have all left the window is removed, which keeps the
                // dictionary from growing with past senders.
                if (!record.Value.Any())
                {
                    _messagesOccurrenceDictionary.TryRemove(record.Key, out _);
                }
            }
        }

        /// <summary>
        /// Example: end 12:30 with PeriodInMinutes 10 gives 12:20.
        /// </summary>
        private DateTime GetCurrentIntervalStartTime(DateTime currentIntervalEndTime)
        {
            return currentIntervalEndTime.AddMinutes(
                -_transportAntivirusSettingsBulkMessageFilteringSettings.BulkMessagesFilteringSettings
                    .PeriodInMinutes);
        }
    }
}
