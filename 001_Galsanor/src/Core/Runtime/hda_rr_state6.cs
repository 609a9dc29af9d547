using System;

using Galsanor.Config;
using Galsanor.Meters;
using System.ServiceModel;


namespace Galsanor.Core.Runtime
{
	public class hda_rr_state6
	{
		internal int MaxWindow;
		internal int Window;
		internal DateTime timeTag;
		internal int nSeqEmptySlides; // number of slides in a row that had not yeld any result
	}

}
