/*
 * Stim event for a water splash that adds no data of its own.
 */
namespace ZaltaTia.Seasons {
    public class WaterSplashStim : StimEvent {}
}
