using System;
using System.Collections;
using Tvsu.Engine.Process;
using Tvsu.Environment;

namespace Tvsu.Engine.Task
{
	/// <summary>
	/// Searches the updates that apply to this system: the hello process, the help center of each
	/// repository (AryStrLocalRepositories) with the storage of its candidates, the download and the
	/// load of the candidates' descriptors and the recognition of the applicable ones
	/// </summary>
	public class ApplicableUpdatesTask: Task
	{
		private readonly String NAME = "ApplicableUpdatesTask";

		public ApplicableUpdatesTask()
		{
			ProcessList = new ArrayList();
			// The state is set here, before any process runs.
			Session.SessionState = Engine.Session.State.CANDIDATE;
		}

		public override string Name
		{
			get
			{
				return NAME;
			}
		}

		/// <summary>
		/// Builds the list of processes, with the delegate the caller set
		/// </summary>
		public override void PreTask()
		{
			string[] repositories = EnvironmentManager.Instance.AryStrLocalRepositories;
			FactoryHelpCenter factory = new FactoryHelpCenter();
			// One storage instance serves all repositories. It counts its own runs and merges only
			// after the last, so it must not be created per repository.
			SessionStorageProcess storage = new SessionStorageProcess(repositories.Length);

			ProcessList.Clear();
			ProcessList.Add(new HelloProcess());
			for (int i = 0; i < repositories.Length; i++)
			{
				// Help centers are numbered from 1, together with the total, in repository order.
				ProcessList.Add(factory.GetHelpCenter(i + 1, repositories.Length, repositories[i], spDelegate));
				// Storage runs after each help center so that repository's response is kept before
				// the next one runs.
				ProcessList.Add(storage);
			}
			ProcessList.Add(new FileDownloaderProcess(null, true));
			ProcessList.Add(new DescriptorLoaderProcess(spDelegate));
			ProcessList.Add(new RecognizerProcess());
		}

		public override void PostTask()
		{
		}

		/// <summary>
		/// A repository that fails does not stop the search of the others: its error is shown
		/// </summary>
		protected override bool IsContinued(IProcess iprocess)
		{
			// Only failures of these process types are shown through seDelegate, and the search
			// goes on. Any other failure, HelloProcess included, stops the task.
			return iprocess is HelpCenterQuestProcess || iprocess is HelpCenterIndexRepositoryProcess;
		}
	}
}
