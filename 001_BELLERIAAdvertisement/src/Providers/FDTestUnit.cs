/*
 * A test ad unit that reports a load right away; when shown, it reports finish and complete from a
 * background thread.
 */
namespace BELLERIA.Advertisement.Providers
{
	public class FDTestUnit : FDAdUnitEntityBase
	{
		public FDTestUnit (IFDAdProvider provider, FDAdUnit unit) : base (provider, unit)
		{
		}

		void Process ()
		{
			// Emulating showing and finishing ad.
			System.Threading.Thread.Sleep (1000);
			// Runs on the worker thread about one second after ShowAd, reporting finish before
			// complete.
			AdDidFinish ();
			AdDidComplete ();
		}

		protected override void LoadAd ()
		{
			base.LoadAd ();
			AdDidLoad ();
		}

		protected override void ShowAd ()
		{
			base.ShowAd ();
			new System.Threading.Thread (new System.Threading.ThreadStart (Process)).Start ();
		}
	}
}
