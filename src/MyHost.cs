/*
 * Subclasses AxHost to reach its protected GetIPictureDispFromPicture, which converts an Image
 * into a COM picture for command bar buttons.
 */
using System.Windows.Forms;
using System.Drawing ;
namespace OutlookToFM
{
	public class MyHost :AxHost
	{
		public MyHost() : base("59EE46BA-677D-4d20-BF10-8D8067CB8B33")
		{
		}

		public static stdole.IPictureDisp GetIPictureDispFromPicture(System.Drawing.Image image) 
		{ 
			return (stdole.IPictureDisp)AxHost.GetIPictureDispFromPicture(image); 
		}	 
	}
}
