/*
 * Pairs a RemoteFile.Tasks command with the files it acts on; the single-file constructor wraps
 * its file in a one-element array.
 */
using System.Collections.Generic;

namespace ElbeNor.Model {
	public class Task {
		public RemoteFile.Tasks Command {
			get;
			set;
		}

		public IEnumerable<RemoteFile> Files {
			get;
			set;
		}

		public Task( RemoteFile.Tasks command, IEnumerable<RemoteFile> files ) {
			Command = command;
			Files = files;
		}

		public Task( RemoteFile.Tasks command, RemoteFile file ) {
			Command = command;
			Files = new[] { file };
		}
	}
}
