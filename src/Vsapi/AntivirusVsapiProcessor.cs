/*
 * Handles a VSAPI scan request. It wraps the request's property set in a MessageProperties object
 * and runs the inherited ProcessCore on the content id with it. It returns that result together
 * with a VsapiMessageChangedPropertySet over the same properties. Execution context, event
 * publishing and result logging go through InterceptorProcessorBase.
 */
using BusinessRules.Antivirus.ScanningTaskEventHandlers;
using BusinessRules.Scanning;
using Configuration.SecurityForExchange.AttachmentFiltering;
using Enterprise.Common.Logging;
using Enterprise.Common.Logging.ExecutionContext;
using Enterprise.Common.Logging.Reactive;
using InterceptorContext;
using InterceptorContext.Containers;
using InterceptorContext.MessageProperties;
using JetBrains.Annotations;

namespace BusinessRules.Antivirus.Vsapi
{
	public sealed class AntivirusVsapiProcessor : InterceptorProcessorBase<InterceptorContext.MessageProperties.MessageProperties, IVsapiMessage>, IAntivirusVsapiProcessor
	{
		public AntivirusVsapiProcessor(IMessageProcessor<IVsapiMessage> processor, IReactiveEventPublisher<InterceptorEvents> reactiveTestsLogger, IExecutionContextSetter executionContextSetter, IMessageProcessingResultLogger messageProcessingResultLogger)
			: base(executionContextSetter, reactiveTestsLogger, processor, messageProcessingResultLogger)
		{
		}

		public AntivirusVsapiProcessorResult Process(AntivirusVsapiProcessorRequest processorRequest)
		{
			InterceptorContext.MessageProperties.MessageProperties vsapiPropertySet = new InterceptorContext.MessageProperties.MessageProperties(processorRequest.PropertySet);
			// ProcessCore runs first and changes the same vsapiPropertySet instance, for example
			// MIME type or file name. So the changed-property set built afterwards reports what
			// processing altered.
			return new AntivirusVsapiProcessorResult(ProcessCore(processorRequest.ContentId, vsapiPropertySet), new VsapiMessageChangedPropertySet(vsapiPropertySet));
		}
	}
}
