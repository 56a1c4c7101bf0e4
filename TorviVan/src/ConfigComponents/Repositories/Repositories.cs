/*
 * Wraps the repositories XML element as a model node: each repository child element becomes a
 * Repository child at construction, and CreateRepo appends a blank repository to both the model
 * children and the XML element.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace TorviVan.ConfigComponents.Repositories
{
    public class Repositories : ModelBase
    {

        #region Constructors
        public Repositories(XElement repositoriesNode)
            : base(null)
        {
            _node = repositoriesNode;

            // Only direct children named repository are read, and any other child elements are
            // ignored.
            var repositories = new ObservableCollection<Repository>(_node.Elements("repository").Select(t => new Repository(t)));
            Add(repositories);
        }

        #endregion

        public void CreateRepo()
        {
            // The same new element is wrapped by the Repository and appended to the repositories
            // element, with name and url attributes present but empty.
            XElement nodeToAdd = new XElement("repository");
            nodeToAdd.Add(new XAttribute("name", string.Empty));
            nodeToAdd.Add(new XAttribute("url", string.Empty));
            Repository repositoryToAdd = new Repository(nodeToAdd);
            Add(repositoryToAdd);
            _node.Add(nodeToAdd);
        }

        public void RemoveRepo(Repository repository)
        {
            Remove(repository);
        }
    }
}
