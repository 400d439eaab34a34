#pragma warning disable 1591

namespace DorneLor
{
	public partial class Resource
	{
		
		public partial class Menu
		{
			
			// aapt resource value: 0x7f0d0000
			public const int MenuAnimalsInspection = 2131689472;
			
			// aapt resource value: 0x7f0d0001
			public const int MenuChargeSelection = 2131689473;
			
			// aapt resource value: 0x7f0d0002
			public const int MenuDataEntry = 2131689474;
			
			// aapt resource value: 0x7f0d0003
			public const int MenuDataEntryOverview = 2131689475;
			
			// aapt resource value: 0x7f0d0004
			public const int MenuDocumentBrowser = 2131689476;
			
			// aapt resource value: 0x7f0d0005
			public const int MenuExportProtocolOverview = 2131689477;
			
			// aapt resource value: 0x7f0d0006
			public const int MenuMovements = 2131689478;
			
			// aapt resource value: 0x7f0d0007
			public const int MenuMovementsOverview = 2131689479;
			
			// aapt resource value: 0x7f0d0008
			public const int MenuOK = 2131689480;
			
			// aapt resource value: 0x7f0d0009
			public const int MenuOKCancel = 2131689481;
			
			// aapt resource value: 0x7f0d000a
			public const int MenuProcessDetails = 2131689482;
			
			// aapt resource value: 0x7f0d000b
			public const int MenuProcessOverview = 2131689483;
			
			// aapt resource value: 0x7f0d000c
			public const int MenuSearchOnly = 2131689484;
			
			// aapt resource value: 0x7f0d000d
			public const int MenuSearchPrint = 2131689485;
			
			// aapt resource value: 0x7f0d000e
			public const int ToolbarAnimalSelection = 2131689486;
			
			// aapt resource value: 0x7f0d000f
			public const int ToolbarBullSelection = 2131689487;
			
			// aapt resource value: 0x7f0d0010
			public const int ToolbarBullsOverview = 2131689488;
			
			// aapt resource value: 0x7f0d0011
			public const int ToolbarDataEntryOverview = 2131689489;
			
			// aapt resource value: 0x7f0d0012
			public const int ToolbarFarmSelection = 2131689490;
			
			// aapt resource value: 0x7f0d0013
			public const int ToolbarFarmsOverview = 2131689491;
			
			// aapt resource value: 0x7f0d0014
			public const int ToolbarOKCancel = 2131689492;
			
			// aapt resource value: 0x7f0d0015
			public const int ToolbarProcessDetails = 2131689493;
			
			// aapt resource value: 0x7f0d0016
			public const int ToolbarProcessOverview = 2131689494;
			
			/// <summary>
			/// Static constructors run before first use of Menu's static members. The ids here are
			/// const and get inlined into callers at compile time, so UpdateIdValues cannot change
			/// values already compiled elsewhere.
			/// </summary>
			static Menu()
			{
				// Each id above is consecutive from 0x7f0d0000 (2131689472), so 0x7f0d0016 is
				// 2131689472 + 22 = 2131689494.
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>
			/// Menu only holds constants and is never instantiated.
			/// </summary>
			private Menu()
			{
			}
		}
	}
}
#pragma warning restore 1591
