using System;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User.ParameterProxy;

namespace Lornevia.ScreenManagement.WindowManager.FormBase
{
    /// <summary>
    /// Keeps a target's curtain opacity in step with the window manager's ScreenBrightness
    /// parameter, from the moment of creation. A parameter reset leaves the opacity as it is.
    /// </summary>
    public class ScreenOpacity
    {
        private readonly IScreenOpacity _target;
        private readonly DoubleParameterProxy _screenBrightness = new DoubleParameterProxy();
        private readonly ParameterProxySet _parameterSet;

        public ScreenOpacity(IServiceProvider serviceProvider, IScreenOpacity target)
        {
            _target = target;
            _parameterSet = new ParameterProxySet(ServiceLocator.LocateService<IParameterServerDN>(serviceProvider));
            _parameterSet.Add(_screenBrightness.Initialize("WindowManager/ScreenBrightness"));
            _screenBrightness.ValueChangeEvent += ScreenBrightnessValueChangeEvent;
            _parameterSet.Subscribe("Local");
        }

        private void ScreenBrightnessValueChangeEvent(object sender, ValueChangeEventArgs args)
        {
            if (args.changeType == ChangeType.Parameterreset)
                return;

            _target.ScreenCurtainOpacity = ScreenBrightness.ConvertBrightnessToCurtainOpacity(Convert.ToDouble(args.parameterValue));
        }
    }
}
