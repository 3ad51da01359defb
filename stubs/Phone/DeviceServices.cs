// Stand-ins for the phone's device services (device id, toasts, notifications, analytics, fingerprint reader,
// camera, file picker, document viewer): plain versions that talk to the person through the Terminal.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MivoTro.Enums;
using MivoTro.Exceptions;
using MivoTro.Interfaces;
using MivoTro.Services;

namespace MivoTro.Phone
{
    public class PlatformCapabilities : IPlatformCapabilities
    {
        public string GetDeviceId()
        {
            var path = LocalFolder.Combine("device-id");
            if (!File.Exists(path))
                File.WriteAllText(path, Guid.NewGuid().ToString("N"));
            return File.ReadAllText(path).Trim();
        }

        public string GetDeviceDescription() => Environment.MachineName;

        public DeviceTypeEnum GetCurrentDeviceType() => DeviceTypeEnum.Android;

        public void PreventLockScreen(bool enabled)
        {
        }

        public void DialNumber(string number) => Terminal.Say($"[phone] dialling {number}");

        public void SendEmail(string emailAddress) => Terminal.Say($"[phone] writing an e-mail to {emailAddress}");

        public int GetPlatformMajorVersion() => Environment.OSVersion.Version.Major;

        public int GetPlatformMinorVersion() => Environment.OSVersion.Version.Minor;

        public int GetPlatformPatchVersion() => Math.Max(0, Environment.OSVersion.Version.Build);

        public byte GetAppMajorVersion() => (byte)(GlobalInfo.Version?.Major ?? 0);

        public byte GetAppMinorVersion() => (byte)(GlobalInfo.Version?.Minor ?? 0);

        public byte GetAppPatchVersion() => (byte)Math.Max(0, GlobalInfo.Version?.Build ?? 0);
    }

    public class PlatformService : IPlatformService
    {
        public IToastHandler ShowToast(string message, TimeSpan duration, Action<IToastHandler> onDone = null)
        {
            Terminal.Say($"[toast] {message}");
            var toast = new Toast();
            onDone?.Invoke(toast);
            return toast;
        }

        public Task ShowToastAsync(string message, TimeSpan duration)
        {
            Terminal.Say($"[toast] {message}");
            return Task.CompletedTask;
        }

        private class Toast : IToastHandler
        {
            public bool IsActive => false;

            public void Dismiss()
            {
            }

            public void Dispose()
            {
            }
        }
    }

    public class NotificationService : INotificationService
    {
        public void Post(int id, string title, string message) => Terminal.Say($"[notification] {title}: {message}");
    }

    /// <summary>No analytics service can be had here: events go nowhere.</summary>
    public class AnalyticService : IFirebaseAnalyticService
    {
        public void SetAnalyticCollectionEnabled(bool enabled)
        {
        }

        public void LogEvent(string eventName, Action<IParamBuilder> eventParamBuilderAction)
        {
        }

        public void LogEvent(string eventName)
        {
        }

        public void Log(string message)
        {
        }

        public void LogSelectContent(string contentType, string itemId, Action<IParamBuilder> customParamBuilderAction = null)
        {
        }
    }

    /// <summary>A fingerprint reader: the person says whether their finger matched.</summary>
    public class BiometricsService : IBiometricsService
    {
        public BiometricType BiometricEnabledType => BiometricType.Fingerprint;

        public Task<bool> IsAvailable() => Task.FromResult(true);

        public Task Evaluate(string message)
        {
            var answer = Terminal.Ask($"[fingerprint] {message} Touch the sensor: does it match? (y/n)");
            if (answer == null || answer.Trim().Length == 0)
                throw new BiometricsException(true, "Fingerprint authentication was cancelled.");
            if (!answer.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase))
                throw new BiometricsException(false, "Fingerprint not recognized.");
            return Task.CompletedTask;
        }
    }

    /// <summary>A camera whose photo is an image file the person names.</summary>
    public class CameraService : ICameraService
    {
        public event EventHandler<ImageCapturedEventArgs> ImageCaptured;
        public event EventHandler<EventArgs> Cancelled;

        public void CaptureImage(string title, Action<IDocument> onCaptured = null, Action onCancelled = null)
        {
            var photo = FileDocument.Ask($"[camera] {title}: path of the photo (empty to cancel):");
            if (photo == null)
            {
                onCancelled?.Invoke();
                Cancelled?.Invoke(this, EventArgs.Empty);
                return;
            }
            onCaptured?.Invoke(photo);
            ImageCaptured?.Invoke(this, new ImageCapturedEventArgs(photo));
        }
    }

    /// <summary>A file picker (or the camera) whose document is a file the person names.</summary>
    public class DocumentSelector : IDocumentSelector
    {
        private readonly ICameraService _camera;

        public event EventHandler<DocumentSelectedEventArgs> DocumentSelected;
        public event EventHandler<EventArgs> Cancelled;

        public DocumentSelector(ICameraService camera)
        {
            _camera = camera;
        }

        public async Task SelectDocumentAsync(string title, object requestor, ISelectionChooser sourceChooser, Action<IDocument> onSelected = null, Action onCancelled = null)
        {
            const string camera = "Camera", files = "Files";
            var source = sourceChooser != null ? await sourceChooser.SelectChoiceAsync(camera, files) : files;

            IDocument document = null;
            if (source == camera)
                _camera.CaptureImage(title, captured => document = captured);
            else if (source == files)
                document = FileDocument.Ask($"[files] {title}: path of the file (empty to cancel):");

            if (document == null)
            {
                onCancelled?.Invoke();
                Cancelled?.Invoke(this, EventArgs.Empty);
                return;
            }
            onSelected?.Invoke(document);
            DocumentSelected?.Invoke(this, new DocumentSelectedEventArgs(document));
        }
    }

    /// <summary>Documents kept by the app; the phone's document viewer says where each one is.</summary>
    public class PhoneDocumentService : FileDocumentService
    {
        public PhoneDocumentService(IDataStore dataStore) : base(dataStore)
        {
        }

        public override Task<bool> ViewDocument(string documentId)
        {
            var document = Load(documentId);
            if (document == null)
                return Task.FromResult(false);
            Terminal.Say($"[viewer] {document.Name} ({document.ContentType}) is open: {document.Location}");
            return Task.FromResult(true);
        }
    }

    /// <summary>A file on this machine offered to the app as a document.</summary>
    public class FileDocument : DocumentService.DocumentBase
    {
        private readonly string _path;

        public FileDocument(string path)
        {
            _path = path;
            Name = Path.GetFileName(path);
        }

        public static FileDocument Ask(string question)
        {
            while (true)
            {
                var path = Terminal.Ask(question)?.Trim().Trim('"');
                if (string.IsNullOrEmpty(path))
                    return null;
                if (File.Exists(path))
                    return new FileDocument(Path.GetFullPath(path));
                Terminal.Say($"No such file: {path}");
            }
        }

        public override Task<Stream> OpenReadStreamAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult<Stream>(File.OpenRead(_path));
        }
    }
}
