/*
 * Plain data holder for a user's id, login names, password and deleted flag, with no behavior.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Data.Dto
{
    public class UserDto
    {
        public int UserId { get; set; }

        public string LoginId { get; set; }

        public string EmailLoginId { get; set; }

        public string Password { get; set; }

        public bool IsDeleted { get; set; }
    }
}
