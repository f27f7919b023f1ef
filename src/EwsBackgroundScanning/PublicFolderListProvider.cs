/*
 * Lists the public folders to scan by running an embedded Exchange PowerShell script, which writes
 * two temporary files: one listing folders and one listing skipped folders with a reason. Each
 * file is parsed into records separated by blank lines, with one value per line. A folder record
 * needs five values and a skipped-folder record needs four. The base class then narrows both lists
 * to containers in scan-enabled storages. A script failure returns the empty set. A malformed
 * skipped-folders file only empties that one list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BusinessRules.Antivirus.Properties;
using Common.Logging;
using Enterprise.Common;
using Enterprise.Common.Helpers;
using Enterprise.Common.Logging;
using Enterprise.Common.Utilities;
using Enterprise.Configuration;
using ExchangePowerShellScript = Common.PowerShell.ExchangePowerShellScript;
using PowerShellScriptExecutionException = Common.PowerShell.PowerShellScriptExecutionException;
using PowershellVersion = Common.PowerShell.PowershellVersion;
using IComponentLogger = Enterprise.Common.Logging.IComponentLogger;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
	public sealed class PublicFolderListProvider : EwsScannableItemsListProviderBase, IPublicFolderListProvider
	{
		/// <summary>
		/// Five lines per folder record, matching the five PublicFolderDescriptor constructor
		/// arguments in order.
		/// </summary>
		private const int numberOfArgumentsPerFolder = 5;
		/// <summary>
		/// Four lines per skipped record: full name, mailbox, store and reason.
		/// </summary>
		private const int numberOfArgumentsPerSkippedFolder = 4;

		private readonly IComponentLogger _logger;

		public PublicFolderListProvider(
			IComponentLogger logger,
			IConfigurationManager configurationManager,
			ISubsetLogger subsetLogger,
			string serverHostname,
			bool isLocalOnlyStoragesRequired = true)
			: base(configurationManager, subsetLogger, serverHostname, isLocalOnlyStoragesRequired)
		{
			_logger = logger;
		}
		
		public PublicFoldersSet GetPublicFolders()
		{
			var script = EmbeddedResourcesHelper.GetResourceString(Resources.DumpPublicFoldersInfo);

			var powerShellScript = new ExchangePowerShellScript(_logger, PowershellVersion.Version2);
			// Both temp files live until the method returns, so the skipped file still exists when
			// it is read during construction of the result.
			using (var publicFolderTempFileHolder = new TempFileHolder())
			using (var skippedFoldersTempFileHolder = new TempFileHolder())
			{
				string foldersOutput;
				try
				{
					// Each path is wrapped in quotes so that a path containing spaces reaches the
					// script as one argument.
					powerShellScript.Run(
						script, "\"" + publicFolderTempFileHolder.Filename + "\" \"" + skippedFoldersTempFileHolder.Filename + "\"");

					using (var fileReader = new System.IO.StreamReader(publicFolderTempFileHolder.OpenStream()))
					{
						foldersOutput = fileReader.ReadToEnd();
					}
				}
				catch (PowerShellScriptExecutionException exception)
				{
					_logger.WriteException(exception);
					// Only script execution failures are caught here; an error while reading the
					// output file propagates.
					return PublicFoldersSet.EmptySet;
				}

				// The folder entries are not materialized here, so a folder record of the wrong
				// length fails whenever the sequence is enumerated, outside the catch above.
				return new PublicFoldersSet(
					GetContainersInScanEnabledStorages(GetEntries(foldersOutput, numberOfArgumentsPerFolder)
						.Select(CreatePublicFolderDescriptor)),
					GetContainersInScanEnabledStorages(GetSkippedOutputFolders(skippedFoldersTempFileHolder)));
			}
		}

		private IEnumerable<SkippedPublicFolderDescriptor> GetSkippedOutputFolders(TempFileHolder skippedFoldersFile)
		{
			using (var fileReader = new System.IO.StreamReader(skippedFoldersFile.OpenStream()))
			{
				try
				{
					// GetEntries is lazy: the records are read here, so its record-length check fails
					// inside this try.
					return GetEntries(fileReader.ReadToEnd(), 
						numberOfArgumentsPerSkippedFolder).Select(values => new SkippedPublicFolderDescriptor(
						values[0], values[1], values[2], values[3])).ToArray();
				}
				catch (Exception exception)
				{
					_logger.WriteException(exception);
				}

				// Reached only after an exception has been logged.
				return Enumerable.Empty<SkippedPublicFolderDescriptor>();
			}
		}

		private static PublicFolderDescriptor CreatePublicFolderDescriptor(string[] values)
		{
			return new PublicFolderDescriptor(values[0], values[1], values[2], values[3], values[4]);
		}

		/// <summary>
		/// Splits on blank lines into records, then on newlines into values, accepting both LF and
		/// CRLF. For example, "A\r\nB\r\n\r\nC\r\nD" with entryLength 2 yields [A, B] and [C, D].
		/// Empty lines are dropped, so a record containing an empty value comes out one value short
		/// and fails the check.
		/// </summary>
		private static IEnumerable<string[]> GetEntries(string output, int entryLength)
		{
			var doubleNewLineSeparator = new[] { "\n\n", "\r\n\r\n" };
			var singleNewLineSeparator = new[] { "\n", "\r\n" };
			foreach (var publicFolder in
				output.Split(doubleNewLineSeparator, StringSplitOptions.RemoveEmptyEntries))
			{
				var publicFolderArgs = publicFolder.Split(
					singleNewLineSeparator, StringSplitOptions.RemoveEmptyEntries);
				Guard.CheckTrue(
					publicFolderArgs.Length == entryLength, "values.length == " + entryLength);
				yield return publicFolderArgs;
			}
		}
	}
}
