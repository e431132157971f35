namespace Shared.Storage
{
	/// <summary>
	/// Transfer object of a screenshot sequence document, as it is saved.
	/// </summary>
	public class ScreenshotSequenceDocumentDto
	{
		public int? UserId { get; }
		public string EnvironmentId { get; }
		public long Sequence { get; }

		public ScreenshotSequenceDocumentDto(int? userId, string environmentId, long sequence)
		{
			UserId = userId;
			EnvironmentId = environmentId;
			Sequence = sequence;
		}
	}
}
