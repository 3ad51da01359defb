namespace MivoTro.Phone { static class P { static void Main() {} } }
