/*
 * Creates a native IO controller on construction and keeps its pointer in obj.
 */
using ModelExporter;
using System;
using static SharpZalvabexIO.IO;

namespace SharpZalvabexIO
{
	public partial class Controller
	{
		unsafe public zalvabexIO.Controller *obj = null;

		unsafe public Controller()
		{
			obj = null;

			obj = OnBeGCollectedEvent.CreateIOController();
			GC.KeepAlive(this);
		}
	}
}
