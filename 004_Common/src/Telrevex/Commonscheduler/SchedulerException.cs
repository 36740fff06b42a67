/*
 * Exception type for scheduler errors that passes message and inner exception unchanged to
 * Exception.
 */
using System;

namespace Telrevex.Commonscheduler{
	public class SchedulerException : Exception{
		public SchedulerException():base(){
		}

		public SchedulerException(String str):base(str){
		}

		public SchedulerException(String str, Exception exc):base(str,exc){
		}
	}
}
