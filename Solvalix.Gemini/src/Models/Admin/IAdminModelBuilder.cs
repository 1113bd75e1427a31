/*
 * Contract for an admin page builder bound to a controller. It builds the page model, checks
 * access, saves data and renders an editor. It returns download bytes, passing the file name and
 * content type back through out parameters. It also handles property edits, deletes, resequencing
 * and adds, each keyed by an integer id.
 */
using System.Web;

using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure;

namespace Solvalix.Gemini.Models.Admin
{
    public interface IAdminModelBuilder
    {
        BaseController Controller { get; set; }

        BaseAdminModel GetModel();

        object SaveData();

        string Editor();

        byte[] Download(int id, out string fileName, out string contentType);

        string Resequence();

        string SaveProperty(int id, string property, string value);

        string GetProperty(int id, string property);

        string DeleteAction(int id);

        string DeleteMessage(int id);

        string DeleteForm(int id);

        string Add();

        bool CanAccess();
    }    
}
