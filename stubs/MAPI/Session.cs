// Stand-in for CDO's MAPI library (the MAPI.Session class of CDO 1.2.1), which can't be had here.
// It carries CDO's class id, so that the regsvr32 stand-in registers it: that is how CDO is
// installed on this machine. The tool only creates it, to check that CDO is there.
using System.Runtime.InteropServices;

namespace MAPI
{
	[Guid("3FA7DEB3-6438-101B-ACC1-00AA00423326")]
	public class Session
	{
	}
}
