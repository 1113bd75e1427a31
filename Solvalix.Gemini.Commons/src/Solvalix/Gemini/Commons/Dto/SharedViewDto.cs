/*
 * Pairs a shared view entity with a project and a user, in a plain form and a generic form
 * parameterised by T. The generic form can be built from the plain one.
 */
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using Newtonsoft.Json;

namespace Solvalix.Gemini.Commons.Dto
{
    public class SharedViewDto : BaseDto
    {
        public ProjectDto Project { get; set; }

        public UserDto User { get; set; }

        [JsonProperty("BaseEntity")]
        public new SharedView Entity { get => (SharedView)base.Entity; set => base.Entity = value; }

        public SharedViewDto(SharedView sharedView, ProjectDto project, UserDto user) : base(sharedView)
        {
            Entity = sharedView;
            Project = project;
            User = user;
        }

        /// <summary>
        /// Fills every reference with a new empty object, so Project and User are non-null by
        /// default.
        /// </summary>
        public SharedViewDto() : this(new SharedView(), new ProjectDto(), new UserDto())
        {

        }
    }

    public class SharedViewDto<T> : BaseDto
    {
        public ProjectDto Project { get; set; }

        public UserDto User { get; set; }

        [JsonProperty("BaseEntity")]
        public new SharedView<T> Entity { get => (SharedView<T>)base.Entity; set => base.Entity = value; }

        public SharedViewDto(SharedView<T> sharedView, ProjectDto project, UserDto user) : base(sharedView)
        {
            Entity = sharedView;
            Project = project;
            User = user;
        }

        /// <summary>
        /// Converts a plain shared view DTO by wrapping its entity in a new SharedView&lt;T&gt;.
        /// The Project and User references are reused rather than copied, so changes made through
        /// either DTO show in both.
        /// </summary>
        public SharedViewDto(SharedViewDto sharedView) : this(new SharedView<T>(sharedView.Entity), sharedView.Project, sharedView.User)
        {
        }

        public SharedViewDto() : this(new SharedView<T>(), new ProjectDto(), new UserDto())
        {

        }

    }

}
