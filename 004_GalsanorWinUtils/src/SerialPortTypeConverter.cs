using System;
using System.IO.Ports;
using System.ComponentModel;

namespace Galsanor.WinUtils
{
	public class SerialPortTypeConverter : StringConverter
	{
		/// <summary>
		/// Support a list of com ports from which one can be selected
		/// </summary>
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		/// <summary>
		/// Values do not have to exclusive
		/// </summary>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return false;
		}

		/// <summary>
		/// Returns a list of all available com ports from which one can be selected
		/// </summary>
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
            String[] names = SerialPort.GetPortNames();
            // sisteminze listën
            Array.Sort(names, new Comparison<String>(CompareSerialPortNames));
			return new StandardValuesCollection(names);
		}

        /// <summary>
        /// Krahaso portat serialë për t'i sistemuar ne menyre te rritur
        /// </summary>
        public static int CompareSerialPortNames(String x, String y)
        {
            if (x.StartsWith("COM") && y.StartsWith("COM"))
            {
                int xx = Convert.ToInt32(x.Substring(3));
                int yy = Convert.ToInt32(y.Substring(3));
                return (xx - yy);
            } 

            return x.CompareTo(y);
        }


	}
}
