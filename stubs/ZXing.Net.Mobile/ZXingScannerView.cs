// Stand-in for ZXing.Net.Mobile.Forms 2.x (not served by any registry here): only the members MivoTro uses.
// There is no camera: the host reports what the camera sees through RaiseScanResult.
using System.Collections.Generic;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public bool? AutoRotate { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : Xamarin.Forms.View
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();
        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; } = true;

        public void AutoFocus()
        {
        }

        /// <summary>Reports a code the camera has read; ignored unless scanning and analyzing.</summary>
        public void RaiseScanResult(Result result)
        {
            if (IsScanning && IsAnalyzing)
                OnScanResult?.Invoke(result);
        }
    }
}
