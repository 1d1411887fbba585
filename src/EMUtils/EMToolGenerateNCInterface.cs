/*
 * Declares an interface of ten read-write int properties: nine named as options plus
 * MultiProductionTimes. Nothing here limits their values, so what counts as valid is left to
 * implementers and callers.
 */
namespace EMUtils
{
   public interface  EMToolGenerateNCInterface
    {
        int ShortDistNotLiftOption
        {
            get;set;
        }
        int PrePircingOption
        {
            get; set;
        }
        int DeFilmOption
        {
            get; set;
        }
        int SecondCoolingOption
        {
            get; set;
        }
        int MultiProductionEnableOption
        {
            get; set;
        }
        int MultiProductionTimes
        {
            get; set;
        }
        int KeepValveOpenOption
        {
            get; set;
        }
        int IgnoreLayerOption
        {
            get; set;
        }
        int FollowingOption
        {
            get; set;
        }
        int ProdutionOption
        {
            get; set;
        }
    }
}
