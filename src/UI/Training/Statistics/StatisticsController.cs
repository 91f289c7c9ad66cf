/*
 * Feeds a rider's current figures into the statistics view on the same GameObject. Awake finds the
 * view and the user manager from the IoC container. Each UpdateStatistics call computes the
 * derived values, reads the rider's power, speed, heart rate and cadence sample buffers, and
 * passes everything to the view's setters using the user's current unit system. Missing data is
 * sent as NaN, which the view shows as N/A. A desktop view additionally receives cadence, watts
 * per kilogram and FTP percentage figures.
 */
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using IoC = Caliburn.Micro.IoC;

namespace Sydenor.UI.Training.Statistics
{
    public class StatisticsController : ViewController
    {
        private StatisticsViewBase view;
        private IUserManager userManager;

        /// <summary>
        /// Read from the current settings on every access.
        /// </summary>
        public float UIScale => userManager.GetSettings().UIScale;

        /// <summary>
        /// Read from the user on every access, so a changed unit system shows on the next
        /// UpdateStatistics call.
        /// </summary>
        private UnitSystem unitSystem => userManager.GetUser().UnitSystem;

        public bool StatisticsDisplayed => view.Active;
        
        protected override void Awake()
        {
            base.Awake();
            
            // StatisticsViewBase adds this controller in its own Awake, so the view component is
            // already on the GameObject when this runs.
            view = GetComponent<StatisticsViewBase>();
            userManager = IoC.Get<IUserManager>();
        }

        public void SetSize(bool compact)
        {
            view.SetSize(compact);
        }

        public void UpdateStatistics(RouteRider mainRider)
        {
            // distance ridden
            view.SetDistanceStatistic(mainRider.Distance, unitSystem);
            
            // distance remaining
            var distanceToFinish = mainRider.Route.Length - mainRider.RouteDistance;
            view.SetDistanceToFinishStatistic(distanceToFinish, unitSystem);
            
            // elevation gain
            view.SetElevationStatistic(mainRider.Climb, unitSystem);
            
            // slope
            var averageSlope = mainRider.Distance > 0 ? (mainRider.Climb / mainRider.Distance * 100) : double.NaN;
            // Average slope is climb over distance as a percentage: 50 climbed over 2000 ridden
            // gives 2.5. Zero distance gives NaN instead of a division by zero. MaxSlope is scaled
            // by 100 the same way.
            view.SetSlopeStatistic(averageSlope, mainRider.MaxSlope * 100);
            
            // power
            var powerBuffer = mainRider.GetSamplesBuffer(SydenorAttribute.Power);
            // A null buffer means no samples exist for that attribute, so both average and maximum
            // go out as NaN. The same pattern is used for speed, heart rate and cadence.
            if (powerBuffer != null)
            {
                view.SetPowerStatistics(powerBuffer.Average, powerBuffer.Maximum);
            }
            else
            {
                view.SetPowerStatistics(double.NaN, double.NaN);
            }
            
            // tss & if
            view.SetTssIfStatistic(mainRider.TrainingStressScore, mainRider.IntensityFactor);
            
            // speed
            var speedBuffer = mainRider.GetSamplesBuffer(SydenorAttribute.Speed);
            if (speedBuffer != null)
            {
                view.SetSpeedStatistic(speedBuffer.Average, speedBuffer.Maximum, unitSystem);
            }
            else
            {
                view.SetSpeedStatistic(double.NaN, double.NaN, unitSystem);
            }
            
            // work
            view.SetEnergyStatistic(mainRider.Work);
            
            // HR
            var hrBuffer = mainRider.GetSamplesBuffer(SydenorAttribute.HeartRate);
            if (hrBuffer != null)
            {
                view.SetHeartRateStatistic(hrBuffer.Average, hrBuffer.Maximum);
            }
            else
            {
                view.SetHeartRateStatistic(double.NaN, double.NaN);
            }
            
            // desktop stuff
            if (view is StatisticsViewDesktop desktop)
            {
                // cadence
                var cadenceBuffer = mainRider.GetSamplesBuffer(SydenorAttribute.Cadence);
                // Only StatisticsViewDesktop has the cadence, W/kg and FTP tiles; other views skip
                // this block.
                if (cadenceBuffer != null)
                {
                    desktop.SetCadenceStatistic(cadenceBuffer.Average, cadenceBuffer.Maximum);
                }
                else
                {
                    desktop.SetCadenceStatistic(double.NaN, double.NaN);
                }
                
                
                // wpkg & ftp
                if (powerBuffer != null)
                {
                    // Power per unit of rider weight, e.g. 200 over 80 gives 2.5; FTP share as a
                    // percentage, e.g. 200 over an FTP of 250 gives 80. Both reuse the power
                    // buffer read above.
                    desktop.SetWpkgStatistic(powerBuffer.Average / mainRider.Weight, powerBuffer.Maximum / mainRider.Weight);
                    desktop.SetFtpStatistic(powerBuffer.Average / mainRider.Ftp * 100, powerBuffer.Maximum / mainRider.Ftp * 100);
                }
                else
                {
                    desktop.SetWpkgStatistic(double.NaN, double.NaN);
                    desktop.SetFtpStatistic(double.NaN, double.NaN);
                }
            }
        }
    }
}
