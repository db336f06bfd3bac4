// Stand-in for the product activation (licence) server that src/RalbevioWeb/ProductActivation.cs
// calls over SOAP (Activate(licenseKey, pcIdentifier, version), answered with an XmlElement that
// has a status attribute). It listens on a loopback address only and answers every Activate with
// status invalidLicense: it always refuses.
using System.Xml;

const string ServiceNamespace = "http://talvinor.example/ProductActivation/";
const string Refusal =
	"<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
	"<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
	"<ActivateResponse xmlns=\"" + ServiceNamespace + "\"><ActivateResult>" +
	"<Activation status=\"invalidLicense\" />" +
	"</ActivateResult></ActivateResponse>" +
	"</soap:Body></soap:Envelope>";

WebApplication app = WebApplication.Create(args);
app.MapPost("/ProductActivation.asmx", async (HttpRequest request) =>
{
	XmlDocument call = new XmlDocument();
	try
	{
		call.LoadXml(await new StreamReader(request.Body).ReadToEndAsync());
	}
	catch (XmlException)
	{
		return Results.BadRequest();
	}
	if (call.GetElementsByTagName("Activate", ServiceNamespace).Count == 0)
		return Results.BadRequest();
	return Results.Text(Refusal, "text/xml; charset=utf-8");
});
app.Run(args.Length > 0 ? args[0] : "http://127.0.0.1:8731");
