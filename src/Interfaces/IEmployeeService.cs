/*
 * Offers personal details, contact details and the photo, each both as a DataSyncOp and through a
 * synchronous getter.
 */
using MivoTro.Core;
using MivoTro.Models;
using MivoTro.Utility;

namespace MivoTro.Interfaces
{
    public interface IEmployeeService
    {
        DataSyncOp<UserPersonalDetails> PersonalDetailsSyncOp { get; }

        UserPersonalDetails GetPersonalDetails();

        DataSyncOp<UserContactDetails> ContactDetailsSyncOp { get; }

        UserContactDetails GetContactDetails();

        DataSyncOp<EmployeePhoto> EmployeePhotoSyncOp { get; }

        EmployeePhoto GetEmployeePhoto();
    }
}
