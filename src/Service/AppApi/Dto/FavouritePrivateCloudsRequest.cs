/*
 * Request type with no members, so it carries no data.
 */
namespace TaltaTor.Service.AppApi.Dto
{
    public class FavouritePrivateCloudsRequest
    {
        public FavouritePrivateCloudsRequest()
        {
        }
    }
}
