using System;
using SolvaLix.Gemini.Commons.Entity;
using SolvaLix.Gemini.Commons.Rest;

namespace SolvaLix.Gemini.WebServices
{
    /// <summary>
    /// Wraps the project endpoints of the web API, one method per request. Each method builds its
    /// path from IDs and sends the given entity, if any, as the body with the stated verb.
    /// </summary>
    public class ProjectsService : BaseService
    {

        /// <summary>
        /// The parameterless constructor leaves address and credentials to the base class. Until
        /// those are set, requests have no server to go to.
        /// </summary>
        public ProjectsService()
        {
        }

        /// <summary>
        /// Address, username, password and API key are handed to the base class unchanged.
        /// ServiceManager removes any trailing slash from the address before calling this.
        /// </summary>
        public ProjectsService(string url, string username, string password, string apiKey)
            : base(url, username, password, apiKey)
        {
        }


        /// <summary>
        /// Return a list of projects for the user
        /// </summary>
        public ProjectEN[] GetProjects()
        {
            // Every call in this class goes through the base GetResponse, which combines the
            // relative path with the base address given to the constructor. Each path therefore
            // starts with a slash and assumes that address has no trailing slash.
            return GetResponse<ProjectEN[]>("/api/projects.ashx/projects", null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Gets a specific project based on its id
        /// </summary>
        /// <param name="id"></param>
        public ProjectEN GetProject(int id)
        {
            // The ID is written with the current culture's integer format. Values are expected to
            // be positive, since a negative ID would put a minus sign into the path.
            return GetResponse<ProjectEN>("/api/projects.ashx/projects/" + id.ToString(), null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Creates a new project and adds the user to the project team
        /// </summary>
        /// <param name="project"></param>
        /// <returns>ProjectEN</returns>
        public ProjectEN CreateProject(ProjectEN project)
        {
            return GetResponse<ProjectEN>("/api/projects.ashx/projects", project, RestConstants.RequestType.Post);
        }
        /// <summary>
        /// Updates an existing project
        /// </summary>
        /// <param name="project"></param>
        /// <returns>Project</returns>
        public ProjectEN UpdateProject(ProjectEN project)
        {
            // The route ID comes from project.ProjectID, not from a separate argument. The project
            // must already exist and carry its ID, or the PUT targets ID 0.
            return GetResponse<ProjectEN>("/api/projects.ashx/projects/" + project.ProjectID, project, RestConstants.RequestType.Put);
        }
        /// <summary>
        /// Deletes an existing project
        /// </summary>
        /// <param name="id"></param>
        public void DeleteProject(int id)
        {
            // The return value is discarded. Failures only surface if GetResponse throws on them.
            GetResponse<ProjectEN>("/api/projects.ashx/projects/" + id, null, RestConstants.RequestType.Delete);
        }
        /// <summary>
        /// Returns true if the code is already in use by a project
        /// </summary>
        /// <param name="projectCode"></param>
        /// <returns>Returns true, if the a project code has already been set, false otherwise</returns>
        public bool ProjectCodeExists(string projectCode)
        {
            // The code is encoded because it becomes a path segment. A raw slash or reserved
            // character in it would change the route.
            ProjectEN project = GetResponse<ProjectEN>("/api/projects.ashx/projects/code/" + EncodeString(projectCode), null, RestConstants.RequestType.Get);

            // A project ID of 0 is taken to mean that no project matched the code. The server is
            // expected to return an empty project rather than null. A null result would throw here
            // instead of returning false.
            if (project.ProjectID == 0)
                return false;
            return true;
        }
        /// <summary>
        /// Returns a project 
        /// </summary>
        /// <param name="projectCode"></param>
        /// <returns>ProjectEN</returns>
        public ProjectEN GetProject(string projectCode)
        {
            // Uses the same route as ProjectCodeExists. An unknown code may come back as a project
            // with ID 0 rather than as null.
            return GetResponse<ProjectEN>("/api/projects.ashx/projects/code/" + EncodeString(projectCode), null, RestConstants.RequestType.Get);
        }

        /// <summary>
        /// Creates new project component
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="component"></param>
        /// <returns>ComponentEN</returns>
        public ComponentEN CreateComponent(int projectId, ComponentEN component)
        {
            // The parent project comes from projectId, not from any field of the component. The
            // two are not checked against each other here.
            return GetResponse<ComponentEN>("/api/projects.ashx/projects/" + projectId + "/components", component, RestConstants.RequestType.Post);
        }
        /// <summary>
        /// Returns list of project components
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns>ComponentEN[]</returns>
        public ComponentEN[] GetComponents(int projectId)
        {
            return GetResponse<ComponentEN[]>("/api/projects.ashx/projects/" + projectId + "/components", null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Returns a component
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="componentId"></param>
        /// <returns>ComponentEN</returns>
        public ComponentEN GetComponent(int projectId, int componentId)
        {
            return GetResponse<ComponentEN>("/api/projects.ashx/projects/" + projectId + "/components/" + componentId, null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Updates an existing project component
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="component"></param>
        /// <returns>ComponentEN</returns>
        public ComponentEN UpdateComponent(int projectId, ComponentEN component)
        {
            // The component ID in the route is read from the component itself. Only projectId
            // comes from the separate argument.
            return GetResponse<ComponentEN>("/api/projects.ashx/projects/" + projectId + "/components/" + component.ComponentID, component, RestConstants.RequestType.Put);
        }
        /// <summary>
        /// Deletes a project component
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="componentId"></param>
        public void DeleteComponent(int projectId, int componentId)
        {
            GetResponse<ComponentEN>("/api/projects.ashx/projects/" + projectId + "/components/" + componentId, null, RestConstants.RequestType.Delete);
        }
        /// <summary>
        /// Creates a project version
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="version"></param>
        /// <returns>VersionEN</returns>
        public VersionEN CreateVersion(int projectId, VersionEN version)
        {
            return GetResponse<VersionEN>("/api/projects.ashx/projects/" + projectId + "/versions", version, RestConstants.RequestType.Post);
        }
        /// <summary>
        /// Returns list of project versions
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns>VersionEN[]</returns>
        public VersionEN[] GetVersions(int projectId)
        {
            return GetResponse<VersionEN[]>("/api/projects.ashx/projects/" + projectId + "/versions", null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Returns a version
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="versionId"></param>
        /// <returns>VersionEN</returns>
        public VersionEN GetVersion(int projectId, int versionId)
        {
            return GetResponse<VersionEN>("/api/projects.ashx/projects/" + projectId + "/versions/" + versionId, null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Updates a project version
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="version"></param>
        /// <returns>VersionEN</returns>
        public VersionEN UpdateVersion(int projectId, VersionEN version)
        {
            // As with components, the version's own VersionID picks the target. A version that was
            // never created would address ID 0.
            return GetResponse<VersionEN>("/api/projects.ashx/projects/" + projectId + "/versions/" + version.VersionID, version, RestConstants.RequestType.Put);
        }
        /// <summary>
        /// Deletes a project version.
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="versionId"></param>
        public void DeleteVersion(int projectId, int versionId)
        {
            GetResponse<VersionEN>("/api/projects.ashx/projects/" + projectId + "/versions/" + versionId, null, RestConstants.RequestType.Delete);
        }

        /// <summary>
        /// Creates a new value for an attribute
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="attribute"></param>
        /// <returns>ProjectAttributeEN</returns>
        public ProjectAttributeEN CreateProjectAttribute(int projectId, ProjectAttributeEN attribute)
        {
            return GetResponse<ProjectAttributeEN>("/api/projects.ashx/projects/" + projectId + "/attributes", attribute, RestConstants.RequestType.Post);
        }
        /// <summary>
        /// Returns the list of attribute values for the project
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns>ProjectAttributeEN[]</returns>
        public ProjectAttributeEN[] GetProjectAttributes(int projectId)
        {
            return GetResponse<ProjectAttributeEN[]>("/api/projects.ashx/projects/" + projectId + "/attributes", null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Returns a specifc project attribute value
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="attributeId"></param>
        /// <returns>ProjectAttributeEN</returns>
        public ProjectAttributeEN GetProjectAttribute(int projectId, int attributeId)
        {
            return GetResponse<ProjectAttributeEN>("/api/projects.ashx/projects/" + projectId + "/attributes/" + attributeId, null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Updates a specified project attribute
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="attribute"></param>
        /// <returns>ProjectAttributeEN</returns>
        public ProjectAttributeEN UpdateProjectAttribute(int projectId, ProjectAttributeEN attribute)
        {
            // The route uses attribute.AttributeID. Keep that ID unchanged between read and
            // update, or the PUT hits a different attribute.
            return GetResponse<ProjectAttributeEN>("/api/projects.ashx/projects/" + projectId + "/attributes/" + attribute.AttributeID, attribute, RestConstants.RequestType.Put);
        }
        /// <summary>
        /// Deletes a project attribute
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="attributeId"></param>
        public void DeleteProjectAttribute(int projectId, int attributeId)
        {
            GetResponse<ProjectAttributeEN>("/api/projects.ashx/projects/" + projectId + "/attributes/" + attributeId, null, RestConstants.RequestType.Delete);
        }

        /// <summary>
        /// Creates a new version attribute value
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="attribute"></param>
        /// <returns>ProjectVersionAttributeEN</returns>
        public ProjectVersionAttributeEN CreateProjectVersionAttribute(int projectId, ProjectVersionAttributeEN attribute)
        {
            // Version attributes live under their own "versionattributes" route. That route is
            // separate from the per-version values handled further down.
            return GetResponse<ProjectVersionAttributeEN>("/api/projects.ashx/projects/" + projectId + "/versionattributes", attribute, RestConstants.RequestType.Post);
        }
        /// <summary>
        /// Returns a list of version attribute values
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns>ProjectVersionAttributeEN[]</returns>
        public ProjectVersionAttributeEN[] GetProjectVersionAttributes(int projectId)
        {
            return GetResponse<ProjectVersionAttributeEN[]>("/api/projects.ashx/projects/" + projectId + "/versionattributes", null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Returns a specific version attribute value
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="attributeId"></param>
        /// <returns>ProjectVersionAttributeEN</returns>
        public ProjectVersionAttributeEN GetProjectVersionAttribute(int projectId, int attributeId)
        {
            return GetResponse<ProjectVersionAttributeEN>("/api/projects.ashx/projects/" + projectId + "/versionattributes/" + attributeId, null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Updates a version attribute value
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="attribute"></param>
        /// <returns>ProjectVersionAttributeEN</returns>
        public ProjectVersionAttributeEN UpdateProjectVersionAttribute(int projectId, ProjectVersionAttributeEN attribute)
        {
            // The route uses attribute.AttributeID, as the project attribute update does.
            return GetResponse<ProjectVersionAttributeEN>("/api/projects.ashx/projects/" + projectId + "/versionattributes/" + attribute.AttributeID, attribute, RestConstants.RequestType.Put);
        }
        /// <summary>
        /// Deletes a version attribute value
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="attributeId"></param>
        public void DeleteProjectVersionAttribute(int projectId, int attributeId)
        {
            GetResponse<ProjectVersionAttributeEN>("/api/projects.ashx/projects/" + projectId + "/versionattributes/" + attributeId, null, RestConstants.RequestType.Delete);
        }

        /// <summary>
        /// Creates a value for a project version attribute
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="versionId"></param>
        /// <param name="attribute"></param>
        /// <returns>VersionAttributeValueEN</returns>
        public VersionAttributeValueEN CreateProjectVersionAttributeValue(int projectId, int versionId, VersionAttributeValueEN attribute)
        {
            // Values hang under a specific version. Both the project ID and the version ID must
            // match on the server.
            return GetResponse<VersionAttributeValueEN>("/api/projects.ashx/projects/" + projectId + "/versions/" + versionId + "/versionattributevalues", attribute, RestConstants.RequestType.Post);
        }
        /// <summary>
        /// Returns a list of version attribute values for a specified project
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="versionId"></param>
        /// <returns>VersionAttributeValueEN[]</returns>
        public VersionAttributeValueEN[] GetProjectVersionAttributeValues(int projectId, int versionId)
        {
            return GetResponse<VersionAttributeValueEN[]>("/api/projects.ashx/projects/" + projectId + "/versions/" + versionId + "/versionattributevalues", null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Return a specified project version attribute value
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="versionId"></param>
        /// <param name="attributeId"></param>
        /// <returns>VersionAttributeValueEN</returns>
        public VersionAttributeValueEN GetProjectVersionAttributeValue(int projectId, int versionId, int attributeId)
        {
            return GetResponse<VersionAttributeValueEN>("/api/projects.ashx/projects/" + projectId + "/versions/" + versionId + "/versionattributevalues/" + attributeId, null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Updates a specified project version attribute value
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="versionId"></param>
        /// <param name="attribute"></param>
        /// <returns>VersionAttributeValueEN</returns>
        public VersionAttributeValueEN UpdateProjectVersionAttributeValue(int projectId, int versionId, VersionAttributeValueEN attribute)
        {
            // The attribute ID in the route is read from the value object. The version ID comes
            // from the argument.
            return GetResponse<VersionAttributeValueEN>("/api/projects.ashx/projects/" + projectId + "/versions/" + versionId + "/versionattributevalues/" + attribute.AttributeID, attribute, RestConstants.RequestType.Put);
        }
        /// <summary>
        /// Deletes a specified version attribute value
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="versionId"></param>
        /// <param name="attributeId"></param>
        public void DeleteProjectVersionAttributeValue(int projectId, int versionId, int attributeId)
        {
            GetResponse<VersionAttributeValueEN>("/api/projects.ashx/projects/" + projectId + "/versions/" + versionId + "/versionattributevalues/" + attributeId, null, RestConstants.RequestType.Delete);
        }
        /// <summary>
        /// Gets the list of Project Default Values
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns>ProjectDefaultValueEN[]</returns>
        public ProjectDefaultValueEN[] GetProjectDefaultValues(int projectId)
        {
            return GetResponse<ProjectDefaultValueEN[]>("/api/projects.ashx/projects/" + projectId + "/defaults", null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Gets a list of custom fields that are displayed on the current project
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns>CustomFieldEN[]</returns>
        public CustomFieldEN[] GetProjectCustomFields(int projectId)
        {
            return GetResponse<CustomFieldEN[]>("/api/projects.ashx/projects/"+projectId+"/customfields", null, RestConstants.RequestType.Get);
        }

        /// <summary>
        /// Return a list of users assigned to the project
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns>UserEN[]</returns>
        public UserEN[] GetProjectResources(int projectId)
        {
            return GetResponse<UserEN[]>("/api/projects.ashx/projects/" + projectId + "/resources", null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Gets the project's road map
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns>IssueEN[]</returns>
        public IssueEN[] GetProjectRoadMap(int projectId)
        {
            return GetResponse<IssueEN[]>("/api/projects.ashx/projects/" + projectId + "/roadmap", null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Gets the project changelog
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns>IssueEN[]</returns>
        public IssueEN[] GetProjectChangeLog(int projectId)
        {
            return GetResponse<IssueEN[]>("/api/projects.ashx/projects/" + projectId + "/changelog", null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Creates a new document
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="document"></param>
        /// <returns>DocumentEN</returns>
        public DocumentEN CreateDocument(int projectId, DocumentEN document)
        {
            return GetResponse<DocumentEN>("/api/projects.ashx/projects/" + projectId + "/documents", document, RestConstants.RequestType.Post);
        }
        /// <summary>
        /// Return a list of a project's documents
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns>DocumentEN[]</returns>
        public DocumentEN[] GetDocuments(int projectId)
        {
            return GetResponse<DocumentEN[]>("/api/projects.ashx/projects/" + projectId + "/documents", null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Returns a document
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="documentId"></param>
        /// <returns>DocumentEN</returns>
        public DocumentEN GetDocument(int projectId, int documentId)
        {
            return GetResponse<DocumentEN>("/api/projects.ashx/projects/" + projectId + "/documents/" + documentId, null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Updates a project document
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="document"></param>
        /// <returns>DocumentEN</returns>
        public DocumentEN UpdateDocument(int projectId, DocumentEN document)
        {
            // This type exposes DocumentId rather than DocumentID. The ID in the route comes from
            // the document being sent.
            return GetResponse<DocumentEN>("/api/projects.ashx/projects/" + projectId + "/documents/" + document.DocumentId, document, RestConstants.RequestType.Put);
        }
        /// <summary>
        /// Deletes a project document
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="documentId"></param>
        public void DeleteDocument(int projectId, int documentId)
        {
            GetResponse<DocumentEN>("/api/projects.ashx/projects/" + projectId + "/documents/" + documentId, null, RestConstants.RequestType.Delete);
        }
        /// <summary>
        /// Creates a new appointment
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="appointment"></param>
        /// <returns>AppointmentEN</returns>
        public AppointmentEN CreateAppointment(int projectId, AppointmentEN appointment)
        {
            return GetResponse<AppointmentEN>("/api/projects.ashx/projects/" + projectId + "/schedule", appointment, RestConstants.RequestType.Post);
        }
        /// <summary>
        /// Gets a list of appointments for a specific user
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="userId"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public AppointmentEN[] GetAppointments(int projectId, int userId, DateTime start, DateTime end)
        {
            // Both dates are turned into path segments by the base GetDate. Their format must stay
            // one the server's route can parse, and it must not contain slashes. The start date is
            // expected not to be later than the end date; nothing here enforces that.
            return GetResponse<AppointmentEN[]>("/api/projects.ashx/projects/" + projectId + "/user/" + userId + "/startdate/" + GetDate(start) + "/enddate/" + GetDate(end) + "/schedule", null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Gets an appointment based on the appointment id
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="appointmentId"></param>
        public AppointmentEN GetAppointment(int projectId, int appointmentId)
        {
            return GetResponse<AppointmentEN>("/api/projects.ashx/projects/" + projectId+"/schedule/" + appointmentId, null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Updates an existing appointment
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="appointment"></param>
        public AppointmentEN UpdateAppointment(int projectId, AppointmentEN appointment)
        {
            // The appointment's own AppointmentId addresses the update. It must be set from a
            // prior create or get.
            return GetResponse<AppointmentEN>("/api/projects.ashx/projects/" + projectId + "/schedule/" + appointment.AppointmentId, appointment, RestConstants.RequestType.Put);
        }
        /// <summary>
        /// Deletes an appointment
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="appointmentId"></param>
        public void DeleteAppointment(int projectId, int appointmentId)
        {
            GetResponse<AppointmentEN>("/api/projects.ashx/projects/" + projectId + "/schedule/" + appointmentId, null, RestConstants.RequestType.Delete);
        }

        #region Structures
        /// <summary>
        /// Gets the workflow for the project
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns>IssueWorkflowEN</returns>
        public IssueWorkflowEN GetWorkflow(int projectId)
        {
            return GetResponse<IssueWorkflowEN>("/api/projects.ashx/projects/" + projectId + "/workflow", null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Gets the field visibility scheme for the project
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns>FieldVisibilitySchemeEN</returns>
        public FieldVisibilitySchemeEN GetFieldVisibilityScheme(int projectId)
        {
            return GetResponse<FieldVisibilitySchemeEN>("/api/projects.ashx/projects/" + projectId + "/fieldvisibility", null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Returns the priority levels for the project
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns>IssuePriorityEN[]</returns>
        public IssuePriorityEN[] GetPriorities(int projectId)
        {
            return GetResponse<IssuePriorityEN[]>("/api/projects.ashx/projects/" + projectId + "/priorities", null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Returns the severity levels for the project
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns>IssueSeverityEN[]</returns>
        public IssueSeverityEN[] GetSeverities(int projectId)
        {
            return GetResponse<IssueSeverityEN[]>("/api/projects.ashx/projects/" + projectId + "/severities", null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Returns the issue types for the project
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns>IssueTypeEN[]</returns>
        public IssueTypeEN[] GetTypes(int projectId)
        {
            return GetResponse<IssueTypeEN[]>("/api/projects.ashx/projects/" + projectId + "/types", null, RestConstants.RequestType.Get);
        }
        #endregion

        #region Alerts
        /// <summary>
        /// Returns the user's alert code
        /// This is a sum of all alert events for the user
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="userId"></param>
        public int GetUserAlertCode(int projectId, int userId)
        {
            // The result is an integer rather than an entity. Per the summary, it is the sum of
            // the user's alert events taken as one code.
            return GetResponse<int>("/api/projects.ashx/projects/" + projectId + "/users/" + userId + "/alerts", null, RestConstants.RequestType.Get);
        }
        /// <summary>
        /// Update user's alert code for the current project
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="userId"></param>
        /// <param name="alertCode"></param>
        public int UpdateUserAlertCode(int projectId, int userId, int alertCode)
        {
            // The new code is sent in the path, not in a body. The server's reply, rather than the
            // input, is returned.
            return GetResponse<int>("/api/projects.ashx/projects/" + projectId + "/users/" + userId + "/alerts/"+alertCode, null, RestConstants.RequestType.Put);
        }
        #endregion
    }

}
