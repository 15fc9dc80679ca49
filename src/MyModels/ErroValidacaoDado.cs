/*
 * Error body the API returns: a title and message text.
 */
namespace FidelizaAjuWeb.MyModels
{
    public class ErroValidacaoDado
    {
        public string titulo { get; set; }
        public string erros { get; set; }
    }
}
