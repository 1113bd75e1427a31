/*
 * Pairs a viewing record with its viewed date converted through ToLocal into the current user's
 * time zone; UserDto stays null until assigned.
 */
using System;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Commons.Dto
{
    public class UserViewingDto
    {
        private readonly UserViewing _userViewing;
        public UserViewingDto(UserViewing userViewing, UserContext currentUser)
        {
            _userViewing = userViewing;
            ViewedDate = userViewing.DateViewed.ToLocal(currentUser.User.TimeZone);
        }

        public UserDto UserDto { get; set; }

        public DateTime ViewedDate { get; set; }
    }
}
