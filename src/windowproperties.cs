/*
 * Holds frame window display settings (pane opacity, screen brightness and a dimming curtain) and
 * reports their changes to bound views through property-change notifications. The constructor
 * registers three parameters with a parameter provider and listens for its changes, turning them
 * into notifications or brightness updates. Brightness changes go through SetScreenBrightness,
 * which keeps the brightness object, its parameter and the curtain opacity in step. Brightness and
 * pane transparency are also saved to and loaded from a state storage context.
 */
namespace Lornevia.ScreenManagement.WindowManager
{
    using System;
    using Lornevia.CommonAndInterfaces.Interop.PersistState;
    using Lornevia.CommonAndInterfaces.Utility;
    using Lornevia.CommonAndInterfaces.Utility.Logging;
    using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;
    using Lornevia.CommonAndInterfaces.Interop.Object;
    using System.ComponentModel;
    using System.Windows.Media;

    public class WindowProperties : INotifyPropertyChanged, IPersistStateDN, IObjectInfo
    {
        #region Private Members
        /// <summary>
        /// Lower bound applied to the fallback pane opacity stored by the PaneOpacity setter; it
        /// does not limit the value derived from the transparency parameter.
        /// </summary>
        private const double m_minOpacity = 0.15;

        /// <summary>
        /// Current curtain opacity; it is written only while the curtain parameter is on, and it is
        /// reset to 0 when that parameter is turned off.
        /// </summary>
        private double screenCurtainOpacity;

        private PropertyChangedEventHandler propertyChanged;

        /// <summary>
        /// Fallback opacity, returned by PaneOpacity only if the transparency parameter is null.
        /// </summary>
        private double paneOpacity = 1.0;

        private string m_productName = "ES";

        private string m_productNumber = "50";

        private DoubleParameter paneTransparencyParameter = new DoubleParameter();

        private DoubleParameter screenBrightnessParameter = new DoubleParameter();

        private BoolParameter useBrightnessCurtain = new BoolParameter();

        private ScreenBrightness screenBrightness = new ScreenBrightness();

        private SolidColorBrush backgroundBrush = new SolidColorBrush(System.Windows.Media.Colors.White);

        private string description = "Window properties for Frame Window";
        private string name = "WindowProperties";
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowProperties"/> class.
        /// </summary>
        /// <param name="parameterProvider">The parameter provider.</param>
        public WindowProperties(ParameterProvider parameterProvider)
        {
            // Create Parameters
            parameterProvider.Add(paneTransparencyParameter.Initialize("PaneTransparency", "Set the transparency of the pane windows", 30.0, 0.0, 90.0, 30.0));
            paneTransparencyParameter.AddAttribute("Step", "10");

            // Brightness is registered on the same provider, so a change to it reaches
            // parameterProvider_ParameterChanged, which passes it to SetScreenBrightness.
            parameterProvider.Add(screenBrightnessParameter.Initialize("ScreenBrightness", "Set the brightness of the total screen", 100.0, 0.0, 100.0, 100.0));
            screenBrightnessParameter.AddAttribute("Step", "10");

            parameterProvider.Add(useBrightnessCurtain.Initialize("UseBrightnessCurtain", "Turn on (1) off (0) use of transparant rectangle overlay for controlling brightness", true));

            // Hook up events
            parameterProvider.ParameterChanged += parameterProvider_ParameterChanged; 
        }

        /// <summary>
        /// Dispatches provider changes by parameter name. Transparency only raises PaneOpacity,
        /// because that property is computed from the parameter on each read. Brightness is applied
        /// through SetScreenBrightness, and the curtain switch resets state when turned off.
        /// Changes to any other parameter are ignored.
        /// </summary>
        void parameterProvider_ParameterChanged(object sender, ParameterChangedEventArgs args)
        {
            if (args.Name == paneTransparencyParameter.Name)
            {
                Notify("PaneOpacity");
                return;
            }

            if (args.Name == screenBrightnessParameter.Name)
            {
                if (screenBrightness != null)
                    SetScreenBrightness(screenBrightnessParameter);
            }
            else if (args.Name == useBrightnessCurtain.Name)
            {
                // Turning the curtain off clears its opacity directly, bypassing the
                // ScreenCurtainOpacity setter, which would drop the write while the switch is off.
                // It also sets brightness back to 100.
                if (!(bool)useBrightnessCurtain)
                {
                    this.screenCurtainOpacity = 0;
                    this.screenBrightnessParameter.Value = 100.0;
                }
                // Raised whether the switch went on or off, so bound views re-read the curtain
                // opacity.
                Notify("ScreenCurtainOpacity");
            }
        }

        /// <summary>
        /// Gets or sets the product number.
        /// </summary>
        /// <value>The product number.</value>
        public string ProductNumber
        {
            get { return m_productNumber; }
            set
            {
                m_productNumber = value;
                Notify("ProductNumber");
            }
        }

        /// <summary>
        /// Gets or sets the product name.
        /// </summary>
        /// <value>The product name.</value>
        public string ProductName
        {
            get { return m_productName; }
            set
            {
                m_productName = value;
                Notify("ProductName");
            }
        }

        /// <summary>
        /// Gets or sets the screen curtain opacity.
        /// </summary>
        /// <value>The screen curtain opacity.</value>
        public double ScreenCurtainOpacity
        {
            get { return this.screenCurtainOpacity; }
            set
            {
                // While the curtain switch is off, writes are dropped without notification, so the
                // stored value stays as it was.
                if ((bool)useBrightnessCurtain)
                {
                    this.screenCurtainOpacity = value;
                    Progress.ScreenCurtainOpacity = value;
                    Notify("ScreenCurtainOpacity");
                }
            }
        }

        /// <summary>
        /// Applies a brightness value to the brightness object, then to the parameter, then derives
        /// the curtain opacity from it. It is called from the change handler and from LoadState_r.
        /// </summary>
        private void SetScreenBrightness(double brightness)
        {
            screenBrightness.Brightness = brightness;

            // The parameter is written only when it differs, so a call that came from a change of
            // that same parameter does not set it again.
            if (screenBrightnessParameter != brightness)
            {
                screenBrightnessParameter.Value = brightness;
            }

            ScreenCurtainOpacity = ScreenBrightness.ConvertBrightnessToCurtainOpacity(brightness);
            // The curtain opacity left in place is linear in brightness: 50 gives (100 - 50) * 0.9
            // / 100 = 0.45, 100 gives 0 and 0 gives 0.9. Both assignments go through the setter,
            // so nothing changes while the curtain is off.
            ScreenCurtainOpacity = (100 - brightness) * 0.9 / 100;
         }


        /// <summary>
        /// Gets or sets the pane opacity.
        /// </summary>
        /// <value>The pane opacity.</value>
        public double PaneOpacity
        {
            // Derived from the transparency parameter on each read: a transparency of 30 gives
            // (100 - 30) / 100 = 0.7.
            get 
            {
                if (paneTransparencyParameter != null)
                    return (100 - paneTransparencyParameter) / 100.0;
                
                return paneOpacity; 
            }
            // Writes the inverse into the transparency parameter, so 0.7 becomes (1 - 0.7) * 100 =
            // 30. It also stores a copy clamped to at least 0.15 for the fallback path.
            set
            {
                if (paneTransparencyParameter != null)
                    paneTransparencyParameter.Set((1 - value) * 100);

                paneOpacity = Math.Max(value, m_minOpacity);
                Notify("PaneOpacity");
            }
        }

        /// <summary>
        /// Gets or sets the background brush.
        /// </summary>
        /// <value>The background brush.</value>
        public SolidColorBrush BackgroundBrush
        {
            get { return backgroundBrush; }
            set 
            {
                backgroundBrush = value;
                Notify("BackgroundBrush");
            }
        }


        /// <summary>
        /// Sends the notification.
        /// </summary>
        /// <param name="propName">Name of the prop.</param>
        protected void Notify(string propName)
        {
            // Nothing is raised when no handler is subscribed.
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Explicit accessors keep subscribers in the private delegate that Notify invokes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged += value; }
            remove { propertyChanged -= value; }
        }

        #region IPersistStateDN Members

        /// <summary>
        /// Reads brightness and pane transparency from the state context under the same keys
        /// SaveState_r writes. A missing brightness defaults to 100, and a missing transparency
        /// defaults to the current parameter value. Brightness goes through SetScreenBrightness so
        /// the curtain follows it.
        /// </summary>
        public void LoadState_r(object pUnkStateContext, int persistStateFlag, object pIUnkClientsEnum, out int result)
        {
            result = (int)Lornevia.CommonAndInterfaces.Interop.ILorneviaObject.RetCode.RetOk;

            try
            {
                // A clone load and a normal load read the same two values in the same way.
                if ((persistStateFlag & (int)Lornevia.CommonAndInterfaces.Interop.PersistState.State.CLONE) != 0)
                {
                    ParamStg paramStgStream = new ParamStg(pUnkStateContext);

                    if (paramStgStream != null)
                    {
                        SetScreenBrightness(paramStgStream.GetDoubleValue("ScreenBrightness", 100));

                        paneTransparencyParameter.Value = paramStgStream.GetDoubleValue("PaneTransparency", paneTransparencyParameter);
                    }
                }
                else
                {
                    ParamStg paramStgStream = new ParamStg(pUnkStateContext);

                    if (paramStgStream != null)
                    {
                        SetScreenBrightness(paramStgStream.GetDoubleValue("ScreenBrightness", 100));

                        paneTransparencyParameter.Value = paramStgStream.GetDoubleValue("PaneTransparency", paneTransparencyParameter);
                    }
                    else
                    {
                        result = (int)Lornevia.CommonAndInterfaces.Interop.ILorneviaObject.RetCode.RetBadArgs;

                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception during loading sets the result to RetErr and is logged rather than
                // rethrown.
                result = (int)Lornevia.CommonAndInterfaces.Interop.ILorneviaObject.RetCode.RetErr;
                MsgLog.LogDebugMessage("WindowProperties: Exception in LoadState: " + ex.Message);
            }
        }
        /// <summary>
        /// Writes brightness, taken from the brightness object, and the pane transparency parameter
        /// under the keys LoadState_r reads. The flags and the clients enumerator are not used.
        /// </summary>
        public void SaveState_r(object pUnkStateContext, int persistStateFlag, object pIUnkClientsEnum, out int result)
        {
            result = (int)Lornevia.CommonAndInterfaces.Interop.ILorneviaObject.RetCode.RetOk;

            try
            {
                ParamStg paramStgStream = new ParamStg(pUnkStateContext);

                if (paramStgStream != null)
                {
                    paramStgStream.SetDoubleValue("ScreenBrightness", screenBrightness.Brightness);

                    paramStgStream.SetDoubleValue("PaneTransparency", paneTransparencyParameter);
                }

            }
            catch (Exception ex)
            {
                // Errors are reported through the result code and a debug log entry instead of
                // propagating.
                result = (int)Lornevia.CommonAndInterfaces.Interop.ILorneviaObject.RetCode.RetErr;
                MsgLog.LogDebugMessage("WindowProperties: Exception in SaveState:" + ex.Message);
            }
        }
        #endregion

        #region IObjectInfo Members

        /// <summary>
        /// Of the object-information members, only Description and Name return values; the others
        /// throw NotSupportedException.
        /// </summary>
        public string CLSID
        {
            get { throw new NotSupportedException(); }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        public void EnumSubObjects(out object ppIUnkEnum)
        {
            throw new NotSupportedException();
        }

        public int ID
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public object MetaObject
        {
            get { throw new NotSupportedException(); }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public object Owner
        {
            get { throw new NotSupportedException(); }
        }

        public int SubObjectsCount
        {
            get { throw new NotSupportedException(); }
        }

        #endregion
    }
}
