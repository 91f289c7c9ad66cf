/*
 * Plain result of an FTP test, holding a success flag and the new value.
 */
namespace Sydenor.Backend.Activity.OldModel
{
	public class TrainingFtpResult
	{
		public bool success { get; set; }
		public float newvalue { get; set; }
	}
}
