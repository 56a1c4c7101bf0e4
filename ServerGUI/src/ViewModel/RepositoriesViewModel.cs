/*
 * Exposes a Repositories model's children as a list, with commands to add and remove repositories.
 * The list is raised as changed after each edit so that bindings refresh.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using TorviVan.ConfigComponents;
using TorviVan.ConfigComponents.Repositories;

namespace ServerGUI.ViewModel
{
    public class RepositoriesViewModel : ViewModelBase
    {
        public RelayCommand AddRepoCommand { get; set; }
        public RelayCommand RemoveRepoCommand { get; set; }

        public Repository CurrentRepository { get; set; }

        public Repositories Repositories
        {
            get
            {
                return (Repositories)Model;
            }
        }

        public List<Repository> RepositoryItems
        {
            get
            {
                // Each read builds a new list, so the UI sees adds and removes only once
                // RepositoryItems is raised as changed.
                return Repositories.Children.Cast<Repository>().ToList();
            }
        }

        public RepositoriesViewModel(ModelBase repositories) : base(repositories)
        {
            AddRepoCommand = new RelayCommand(() =>
            {
                Repositories.CreateRepo();
                OnPropertyChanged("RepositoryItems");
            });

            RemoveRepoCommand = new RelayCommand(() =>
            {
                // With no CurrentRepository set, removal does nothing.
                if (CurrentRepository == null) return;
                Repositories.RemoveRepo(CurrentRepository);               
                OnPropertyChanged("RepositoryItems");
            });
        }
    }
}
