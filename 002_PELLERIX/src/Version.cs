using System;

namespace PELLERIX
{
	/// <summary>
	/// Const values are copied into calling assemblies at compile time, so changing one needs those
	/// callers rebuilt.
	/// </summary>
	class Version
	{
		public const string Company = "Jane Doe Software";
		public const string Copyright_2017 = "Copyright © 2017 Jane Doe";
		public const string Copyright_2016 = "Copyright © 2016-2017 Jane Doe";
		public const string Copyright_2015 = "Copyright © 2015-2017 Jane Doe";
		public const string Copyright_2014 = "Copyright © 2014-2017 Jane Doe";
		public const string Copyright_2013 = "Copyright © 2013-2017 Jane Doe";
		public const string Copyright_2012 = "Copyright © 2012-2017 Jane Doe";
		public const string Copyright_2011 = "Copyright © 2011-2017 Jane Doe";
		public const string Copyright_2010 = "Copyright © 2010-2017 Jane Doe";
		public const string Copyright_2009 = "Copyright © 2009-2017 Jane Doe";
		public const string LibraryBuildVersion = "116";
		public const string FirmwareUpdateVersion = "69";
		public const string GARVATROVersion = "12";
		/// <summary>
		/// 20412 unpacks as 20412/10000 = 2, (20412/100)%100 = 4 and 20412%100 = 12, so minor and
		/// revision must each stay below 100.
		/// </summary>
		public const int GARVATROIntVersion = 20412;	// Major*10000 + Minor*100 + Revision
		public const string GARVATROServerVersion = "28";
		public const string RaceViewerSubVersion = "4";
		public const string RaceViewerBuildNumber = "21";
		public const string ControlPointVersion = "6";
		public const string CBWSubVersion = "2";
		public const string CBWBuildNumber = "6";
		// KWTremote
		public const string KWTremoteSubVersion = "1";
		public const string KWTremoteBuildNumber = "4";
		/// <summary>
		/// 10104 unpacks to 1, 1 and 4, matching the sub-version and build strings above.
		/// </summary>
		public const int KWTremoteIntVersion = 10104;	// Major*10000 + Minor*100 + Revision
		// GARVATROMobile
		public const string KWTmobileSubVersion = "0";
		public const string KWTmobileBuildNumber = "0";
		// FenvaRio
		public const string KWTDBUtilSubVersion = "4";
		public const string KWTDBUtilBuildNumber = "4";
		// RLVTool
		public const string RLVToolSubVersion = "1";
		public const string RLVToolBuildNumber = "1";
	}
}
