/*
 * Pairs an EvbeDor.StatusCode with a message and time; the parameterless constructor explicitly
 * starts at UNKNOWN.
 */
namespace EvbeDor
{
	public class ResponseStatus
	{
		public ResponseStatus()
		{
			this.status_no = global::EvbeDor.StatusCode.UNKNOWN;
		}

		public ResponseStatus(global::EvbeDor.StatusCode code, string msg)
		{
			this.status_no = code;
			this.status_message = msg;
		}

		public double time;

		public global::EvbeDor.StatusCode status_no;

		public string status_message;
	}
}
