/*
 * Task named "HelloTask" whose constructor fills the inherited ProcessList with a single
 * HelloProcess. Its PreTask and PostTask hooks do nothing.
 */
using System.Collections;
using Tvsu.Engine.Process;

namespace Tvsu.Engine.Task
{
	public class HelloTask: Task
	{
        private const string NAME = "HelloTask";

        #region override Task methods

        public HelloTask()
        {
            ProcessList = new ArrayList();
            ProcessList.Add(new HelloProcess());
        }

        public override string Name
        {
            get
            {
                return NAME;
            }
        }

        public override void PreTask()
        {
        }

        public override void PostTask()
        {
        }

        #endregion override Task methods
	}
}
