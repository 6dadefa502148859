/*
 * Stores a single reconnect credential record as JSON in one file, with a ".tmp" sibling file used
 * for write-then-replace. A record starts as PendingCommit (TrySavePending), which may nest the
 * earlier session inside it. TryMarkActive promotes it to Active once an acceptance matches.
 * TrySetManualReconnectDeadline stamps an expiry on an Active record, and
 * TryRestorePreviousSession rolls back to the nested session. Every load first cleans up a
 * leftover temp file, and every write goes through the temp file. Recognised file errors become a
 * false result with an error message instead of an exception.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace EVTATOR
{
    public sealed class FileReconnectCredentialStore : IReconnectCredentialStore
    {
        private const string DefaultFileName = "reconnect-credential.json";

        private readonly string filePath;

        public FileReconnectCredentialStore(
            string directoryPath,
            string fileName = DefaultFileName)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                throw new ArgumentException(
                    "Credential directory is required.",
                    nameof(directoryPath));
            }

            // Path.GetFileName keeps only the last part of a path, so "sub/x.json" becomes
            // "x.json" and is rejected. This keeps both files directly inside directoryPath.
            if (string.IsNullOrWhiteSpace(fileName)
                || Path.GetFileName(fileName) != fileName)
            {
                throw new ArgumentException(
                    "Credential file name must be a single file name.",
                    nameof(fileName));
            }

            filePath = Path.Combine(directoryPath, fileName);
            // The temp path is the full file path plus ".tmp", for example
            // "reconnect-credential.json.tmp" in the same directory.
            TemporaryPath = filePath + ".tmp";
        }

        public string TemporaryPath { get; }

        /// <summary>
        /// There are three results. True with a record means a valid record was loaded. False with
        /// a null error means no file exists. False with a message means the record is unreadable
        /// or invalid. Callers tell "missing" apart from a failure by checking whether error is
        /// null.
        /// </summary>
        public bool TryLoad(out ReconnectCredentialRecord record, out string error)
        {
            record = null;
            try
            {
                // Recovery runs before the existence check, so a write that stopped after creating
                // only the temp file can still be loaded.
                RecoverTemporaryFile();
                if (!File.Exists(filePath))
                {
                    error = null;
                    return false;
                }

                // A file that parses but fails IsValid is reported the same way as one that does
                // not parse, and no record is returned.
                if (!TryDeserialize(filePath, out record)
                    || !record.IsValid())
                {
                    record = null;
                    error =
                        "stored reconnect credential record is invalid";
                    return false;
                }

                error = null;
                return true;
            }
            catch (Exception exception) when (IsFileFailure(exception))
            {
                // Only exceptions that IsFileFailure accepts are turned into a failed result. Any
                // other exception propagates to the caller.
                record = null;
                error = "failed to read reconnect credential record";
                return false;
            }
        }

        public bool TrySavePending(
            string endpointKey,
            string credential,
            ulong offerIdLow,
            ulong offerIdHigh,
            bool useIpc,
            out string error,
            bool preservePreviousSession = false)
        {
            // The endpoint key must already be in canonical form: it has to canonicalize
            // successfully with the default port and come out as the exact same string (ordinal
            // comparison). An offer id of 0 in both halves counts as "no offer".
            if (!ReconnectEndpointKey.TryCreate(
                    endpointKey,
                    ServerBootstrap.DefaultPort,
                    out string canonicalEndpointKey)
                || !string.Equals(
                    endpointKey,
                    canonicalEndpointKey,
                    StringComparison.Ordinal)
                || !ReconnectCredentialRecord.IsCredentialFormatValid(credential)
                || (offerIdLow == 0 && offerIdHigh == 0))
            {
                error = "credential offer is invalid";
                return false;
            }

            ReconnectCredentialRecord previousSession = null;
            // When preserving, the session to keep is the current record itself if it is Active.
            // Otherwise it is the current record's own PreviousSession. This way, saving another
            // pending offer on top of a pending one keeps the original Active session rather than
            // nesting the pending one.
            if (preservePreviousSession)
            {
                if (!TryLoad(out ReconnectCredentialRecord current, out error))
                {
                    // A false result with no error from TryLoad means there was no file, so a
                    // specific message is supplied here.
                    if (error == null)
                    {
                        error = "previous session is missing";
                    }

                    return false;
                }

                previousSession = current.State == ReconnectCredentialState.Active
                    ? current
                    : current.PreviousSession;
                // The kept session must use the same endpoint key and the same IPC flag as the new
                // offer. Otherwise nothing is written and the stored record is left unchanged.
                if (previousSession == null
                    || previousSession.EndpointKey != endpointKey
                    || previousSession.UseIpc != useIpc)
                {
                    error = "previous session does not match the team change";
                    return false;
                }
            }

            // The new pending record replaces whatever is stored. Without preservation, the
            // previous Active credential is not kept anywhere.
            ReconnectCredentialRecord record = new ReconnectCredentialRecord
            {
                SchemaVersion = 2,
                EndpointKey = endpointKey,
                Credential = credential,
                OfferIdLow = offerIdLow,
                OfferIdHigh = offerIdHigh,
                State = ReconnectCredentialState.PendingCommit,
                UseIpc = useIpc,
                PreviousSession = previousSession
            };
            return TryWrite(record, out error);
        }

        /// <summary>
        /// Replaces the stored pending record with its nested previous session, giving that session
        /// a manual reconnect deadline. Everything about the pending offer is discarded.
        /// </summary>
        public bool TryRestorePreviousSession(
            long expiresUtcTicks,
            out string error)
        {
            // The deadline, in UTC ticks, must be later than now and no greater than the largest
            // valid DateTime tick count.
            if (expiresUtcTicks <= DateTime.UtcNow.Ticks
                || expiresUtcTicks > DateTime.MaxValue.Ticks)
            {
                error = "previous session recovery deadline is invalid";
                return false;
            }

            if (!TryLoad(out ReconnectCredentialRecord pending, out error)
                || pending.PreviousSession == null)
            {
                if (error == null)
                {
                    error = "previous session is missing";
                }

                return false;
            }

            // The nested record becomes the top-level record. It keeps whatever State and
            // PreviousSession it was saved with.
            ReconnectCredentialRecord restored = pending.PreviousSession;
            restored.ManualReconnectExpiresUtcTicks = expiresUtcTicks;
            return TryWrite(restored, out error);
        }

        /// <summary>
        /// Promotes the stored record to Active only when ReconnectCredentialCorrelation.Matches
        /// confirms it matches the given endpoint and offer id. The file is left untouched if there
        /// is no record or it does not match.
        /// </summary>
        public bool TryMarkActive(
            string endpointKey,
            ulong offerIdLow,
            ulong offerIdHigh,
            out string error)
        {
            if (!TryLoad(out ReconnectCredentialRecord record, out error))
            {
                if (error == null)
                {
                    error =
                        "pending reconnect credential record is missing";
                }

                return false;
            }

            if (!ReconnectCredentialCorrelation.Matches(
                    record,
                    endpointKey,
                    offerIdLow,
                    offerIdHigh))
            {
                error = "credential acceptance does not match the pending offer";
                return false;
            }

            // Once Active, the deadline is reset to 0 and the nested session is removed, so
            // TryRestorePreviousSession has nothing to roll back to after this.
            record.State = ReconnectCredentialState.Active;
            record.ManualReconnectExpiresUtcTicks = 0;
            record.PreviousSession = null;
            return TryWrite(record, out error);
        }

        public bool TrySetManualReconnectDeadline(
            long expiresUtcTicks,
            out string error)
        {
            if (expiresUtcTicks <= DateTime.UtcNow.Ticks
                || expiresUtcTicks > DateTime.MaxValue.Ticks)
            {
                error = "manual reconnect deadline is invalid";
                return false;
            }

            // Only an Active record can take a deadline. A pending record, or no record, gives an
            // error and writes nothing.
            if (!TryLoad(out ReconnectCredentialRecord record, out error)
                || record.State != ReconnectCredentialState.Active)
            {
                if (error == null)
                {
                    error = "active reconnect credential record is missing";
                }

                return false;
            }

            record.ManualReconnectExpiresUtcTicks = expiresUtcTicks;
            return TryWrite(record, out error);
        }

        public bool TryClear(out string error)
        {
            try
            {
                // The temp file is deleted before the main file. If the main file were deleted
                // first and deleting the temp file then failed, the next load would promote the
                // leftover temp file back into the main file.
                if (File.Exists(TemporaryPath))
                {
                    File.Delete(TemporaryPath);
                }

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                error = null;
                return true;
            }
            catch (Exception exception) when (IsFileFailure(exception))
            {
                error = "failed to clear reconnect credential record";
                return false;
            }
        }

        /// <summary>
        /// The record is serialized into the temp file, flushed, and then swapped into place. A
        /// reader therefore finds either the old complete file or the new complete file, never a
        /// partly written one.
        /// </summary>
        private bool TryWrite(
            ReconnectCredentialRecord record,
            out string error)
        {
            try
            {
                // The directory part of the combined path is directoryPath, which is created here
                // if it does not exist.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                if (File.Exists(TemporaryPath))
                {
                    File.Delete(TemporaryPath);
                }

                DataContractJsonSerializer serializer = new DataContractJsonSerializer(
                    typeof(ReconnectCredentialRecord));
                // CreateNew fails if the file already exists, so the stale temp file must be
                // deleted first. FileShare.None blocks other opens while it is being written.
                using (FileStream stream = new FileStream(
                           TemporaryPath,
                           FileMode.CreateNew,
                           FileAccess.Write,
                           FileShare.None))
                {
                    serializer.WriteObject(stream, record);
                    // Flush(true) also flushes the operating system's buffers, so the data is on
                    // disk before the rename.
                    stream.Flush(true);
                }

                if (File.Exists(filePath))
                {
                    // File.Replace needs the destination to exist, so the first write uses Move
                    // instead. A null backup path means no backup copy is kept.
                    File.Replace(TemporaryPath, filePath, null);
                }
                else
                {
                    File.Move(TemporaryPath, filePath);
                }

                error = null;
                return true;
            }
            catch (Exception exception) when (IsFileFailure(exception))
            {
                // A partly written temp file is removed so the next load does not have to inspect
                // it.
                TryDeleteTemporaryFile();
                error = "failed to persist reconnect credential record";
                return false;
            }
        }

        /// <summary>
        /// There are three cases. With no temp file, nothing happens. With both files present, the
        /// main file is treated as authoritative and the temp file is deleted. With only the temp
        /// file, it is promoted if it parses and is valid, and deleted otherwise. I/O exceptions
        /// here propagate into TryLoad's filtered catch.
        /// </summary>
        private void RecoverTemporaryFile()
        {
            if (!File.Exists(TemporaryPath))
            {
                return;
            }

            if (File.Exists(filePath))
            {
                File.Delete(TemporaryPath);
                return;
            }

            if (TryDeserialize(TemporaryPath, out ReconnectCredentialRecord record)
                && record.IsValid())
            {
                File.Move(TemporaryPath, filePath);
                return;
            }

            File.Delete(TemporaryPath);
        }

        /// <summary>
        /// Only parse errors are caught here, so I/O errors reach the caller's IsFileFailure
        /// filter. Content that does not deserialize into a record also returns false.
        /// </summary>
        private static bool TryDeserialize(
            string path,
            out ReconnectCredentialRecord record)
        {
            record = null;
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(
                    typeof(ReconnectCredentialRecord));
                using FileStream stream = new FileStream(
                    path,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read);
                record = serializer.ReadObject(stream) as ReconnectCredentialRecord;
                return record != null;
            }
            catch (Exception exception) when (
                exception is SerializationException
                || exception is FormatException
                || exception is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Any exception is ignored here, so the write error already being reported is not replaced
        /// by a cleanup error.
        /// </summary>
        private void TryDeleteTemporaryFile()
        {
            try
            {
                if (File.Exists(TemporaryPath))
                {
                    File.Delete(TemporaryPath);
                }
            }
            catch (Exception)
            {
                // Best-effort cleanup; the original write failure is reported.
            }
        }

        /// <summary>
        /// ArgumentException and NotSupportedException are included because file APIs raise them
        /// for malformed paths, which is then reported as an ordinary file failure.
        /// </summary>
        private static bool IsFileFailure(Exception exception)
        {
            return exception is IOException
                || exception is UnauthorizedAccessException
                || exception is ArgumentException
                || exception is PlatformNotSupportedException
                || exception is NotSupportedException;
        }
    }
}
