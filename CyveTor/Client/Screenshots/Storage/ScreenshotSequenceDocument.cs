/*
 * Holds a get-only set of a nullable user ID, an environment ID and a sequence number for
 * screenshots, and copies them into a storage DTO.
 */
using Shared.Storage;

namespace CyveTor.Client.Screenshots.Storage
{
    public class ScreenshotSequenceDocument
    {
        public int? UserId { get; }
        public string EnvironmentId { get; }
        public long Sequence { get; }

        public ScreenshotSequenceDocument(int? userId, string environmentId, long sequence)
        {
            UserId = userId;
            EnvironmentId = environmentId;
            Sequence = sequence;
        }

        /// <summary>
        /// Passes the three values to the DTO in user, environment, sequence order; being internal,
        /// only this assembly can call it.
        /// </summary>
        internal ScreenshotSequenceDocumentDto CreateDto()
        {
            return new ScreenshotSequenceDocumentDto(UserId, EnvironmentId, Sequence);
        }
    }
}
