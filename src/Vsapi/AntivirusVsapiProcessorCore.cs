/*
 * Message processor for VSAPI messages. It first offers each message to the filters; a filter that
 * claims the message ends processing with the default result. Otherwise it builds an
 * AntivirusProcessorTask and hands it to the first antivirus processor that accepts it, then reads
 * the result back from the task. CreateLogMessage supplies localized text describing an exception
 * together with the message's sender, subject, submit time and recipients.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BusinessRules.Antivirus.ScanningTaskEventHandlers;
using BusinessRules.Scanning;
using Common.PerformanceCounters;
using Configuration.SecurityForExchange.AttachmentFiltering;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.Common.Logging.Reactive;
using Enterprise.Common.Localizing;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using JetBrains.Annotations;

namespace BusinessRules.Antivirus.Vsapi
{
	public sealed class AntivirusVsapiProcessorCore : MessageProcessor<IVsapiMessage>
	{
		private readonly IEnumerable<IHandler<IVsapiMessage>> _filters;

		private readonly IEnumerable<IHandler<AntivirusProcessorTask<IVsapiMessage>>> _processors;

		private readonly IResourceProvider _resourceProvider;

		public AntivirusVsapiProcessorCore(IEnumerable<IHandler<IVsapiMessage>> filters, IEnumerable<IHandler<AntivirusProcessorTask<IVsapiMessage>>> processors, IDeadlockWatcher deadlockWatcher, IComponentLogger logger, IReactiveEventPublisher<MessageProcessorEvents> reactiveEventPublisher, FilterActionReactiveLogger filterActionReactiveLogger, IResourceProvider resourceProvider, IPerformanceCounterRepository counterRepository)
			: base(logger, reactiveEventPublisher, filterActionReactiveLogger, deadlockWatcher, counterRepository)
		{
			_filters = filters;
			_processors = processors;
			_resourceProvider = resourceProvider;
		}

		protected override ProcessResult ProcessImplementation(MessageContext<IVsapiMessage> context)
		{
			// A message claimed by a filter is not scanned at all.
			if (AnyFilterConditionSatisfies(context.Message, _filters))
			{
				return ProcessResult.Default;
			}
			return ExecuteProcessors(context);
		}

		protected override string CreateLogMessage(IVsapiMessage message, [NotNull] Exception exception)
		{
			// Without a resource provider the exception text is empty.
			if (_resourceProvider != null)
			{
				return _resourceProvider.GetString_Service_BusinessRules_AntivirusVsapi_ProcessException(exception.ToString(), message.From, message.Subject, message.SubmitTime.ToString(CultureInfo.InvariantCulture), message.To);
			}
			return string.Empty;
		}

		[Pure]
		private static bool AnyFilterConditionSatisfies(IVsapiMessage message, IEnumerable<IHandler<IVsapiMessage>> filters)
		{
			// Any stops at the first filter whose CanHandle is true. At most one filter's Handle
			// runs, and enumeration order decides which one. With no filters the result is false
			// and scanning proceeds.
			return filters.Any((IHandler<IVsapiMessage> filter) => TryFilter(filter, message));
		}

		private static bool TryFilter(IHandler<IVsapiMessage> handler, [NotNull] IVsapiMessage message)
		{
			// Handle runs only after CanHandle agrees, and returning true is what stops the
			// remaining filters.
			if (handler.CanHandle(message))
			{
				handler.Handle(message);
				return true;
			}
			return false;
		}

		[Pure]
		private ProcessResult ExecuteProcessors([NotNull] MessageContext<IVsapiMessage> context)
		{
			// Every VSAPI task gets the same single-entry attachment rule list, a new
			// DetectPasswordProtectedOnlyAttachmentFilteringRule2.
			AntivirusProcessorTask<IVsapiMessage> task = new AntivirusProcessorTask<IVsapiMessage>(context.Message, context.ContentId, true, new IAttachmentFilteringRule2[] { new DetectPasswordProtectedOnlyAttachmentFilteringRule2() });
			// Only the first accepting processor handles the task. First throws
			// InvalidOperationException when none accepts, so some processor must accept every
			// task.
			_processors.First((IHandler<AntivirusProcessorTask<IVsapiMessage>> processor) => processor.CanHandle(task)).Handle(task);
			// The result is read from the task after Handle, since the processor records its
			// outcome on the task.
			return task.GetResult();
		}
	}
}
