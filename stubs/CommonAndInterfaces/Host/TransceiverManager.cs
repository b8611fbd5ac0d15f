// Stand-in for the host's transceiver manager, which is not to be had: it replays no sonar data. It
// keeps the replay parameters and, while OperationControl/PlayState is "Running", moves
// ReplayFileOffset on by a hundredth of the current file at every AcousticDeviceSynchroniser/Interval
// milliseconds, through the files of ReplayFileList (";"-joined paths) in turn, and stops at the end;
// playing again from there starts from the first file.
using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.TransceiverManagement;
using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;

namespace Lornevia.CommonAndInterfaces.Host
{
    public class TransceiverManager : ParameterProvider, ITransceiverManager
    {
        private readonly StringParameter _replayFileList = new StringParameter();
        private readonly IntParameter _replayFileOffset = new IntParameter();
        private readonly StringParameter _replayFileName = new StringParameter();
        private readonly StringParameterProxy _playState = new StringParameterProxy();
        private readonly IntParameterProxy _interval = new IntParameterProxy();
        private readonly DispatcherTimer _timer = new DispatcherTimer();

        public TransceiverManager(IParameterServerDN parameterServer)
        {
            Add(_replayFileList.Initialize("ReplayFileList", "Replay files, separated by ';'", ""));
            Add(_replayFileOffset.Initialize("ReplayFileOffset", "Bytes replayed of the current file", 0));
            Add(_replayFileName.Initialize("ReplayFileName", "The file being replayed", ""));
            ParameterChanged += (sender, args) =>
            {
                if (args.Name == _replayFileList.Name)
                {
                    _replayFileName.Value = Files().FirstOrDefault() ?? "";
                    _replayFileOffset.Value = 0;
                }
            };

            _timer.Tick += (sender, args) => Advance();
            ParameterProxySet parameterSet = new ParameterProxySet(parameterServer);
            parameterSet.Add(_playState.Initialize("OperationControl/PlayState"));
            parameterSet.Add(_interval.Initialize("AcousticDeviceSynchroniser/Interval"));
            _playState.ValueChangeEvent += (sender, args) => PlayStateChanged((args.parameterValue as string) == "Running");
            _interval.ValueChangeEvent += (sender, args) => _timer.Interval = TimeSpan.FromMilliseconds(Math.Max(1, _interval.GetValue()));
            parameterSet.Subscribe("Local");
        }

        private string[] Files()
        {
            return _replayFileList.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static long Length(string file)
        {
            return File.Exists(file) ? new FileInfo(file).Length : 0;
        }

        /// <summary>Playing a replay that has reached the end of its last file starts it again from the first.</summary>
        private void PlayStateChanged(bool running)
        {
            string[] files = Files();
            if (running && files.Length > 0 && _replayFileName.Value == files[files.Length - 1] && _replayFileOffset.Value >= Length(files[files.Length - 1]))
            {
                _replayFileName.Value = files[0];
                _replayFileOffset.Value = 0;
            }
            _timer.IsEnabled = running;
        }

        private void Advance()
        {
            string[] files = Files();
            int index = Array.IndexOf(files, _replayFileName.Value);
            if (index < 0)
            {
                _playState.SetValue("Stopped");
                _playState.AcceptChanges();
                return;
            }
            long length = Length(files[index]);
            long offset = _replayFileOffset.Value + Math.Max(1, length / 100);
            if (offset < length)
            {
                _replayFileOffset.Value = (int)offset;
            }
            else if (index + 1 < files.Length)
            {
                _replayFileName.Value = files[index + 1];
                _replayFileOffset.Value = 0;
            }
            else
            {
                _replayFileOffset.Value = (int)length;
                _playState.SetValue("Stopped");
                _playState.AcceptChanges();
            }
        }
    }
}
